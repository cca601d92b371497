/*
 * Holds references to pipeline assets and loads itself on demand from a Resources folder through a
 * lazily cached static accessor. Instances are created from the editor's Create menu. The
 * references are grouped into nested serializable classes, and of these only the shader group
 * declares a field.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Brivatia.HDRP
{
    /// <summary>
    /// A reference to resources for the HDRP Pipeline.
    /// </summary>
    [CreateAssetMenu(fileName = "BrivatiaPipelineResources", menuName = "Brivatia/HDRP/Pipeline Resources")]
    internal class BrivatiaPipelineResources : ScriptableObject
    {
        #region Singleton

        /// <summary>
        /// Holds the result of the first successful load and stays null until a load finds the
        /// asset.
        /// </summary>
        private static BrivatiaPipelineResources instance;

        public static BrivatiaPipelineResources Instance
        {
            get
            {
                // A failed load leaves the cache null, so each later access tries the load again
                // instead of remembering the failure.
                if (instance == null)
                {
                    // The asset must be named BrivatiaPipelineResources and sit in a Resources
                    // folder. Otherwise this returns null.
                    instance = Resources.Load<BrivatiaPipelineResources>(nameof(BrivatiaPipelineResources));
                }
                return instance;
            }
        }

        #endregion

        /// <summary>
        /// Each group is a nested class marked with ReloadGroup; the material, texture, shader
        /// graph and asset groups declare no fields.
        /// </summary>
        public ShaderResources shaders;
        public MaterialResources materials;
        public TextureResources textures;
        public ShaderGraphResources shaderGraphs;
        public AssetResources assets;

        [System.Serializable, ReloadGroup]
        public sealed class ShaderResources
        {
            //------Stylised Sky --------
            public Shader StylisedSkyPrototypePS;
            //------Stylised Sky --------
        }

        [System.Serializable, ReloadGroup]
        public sealed class MaterialResources
        {
        }

        [System.Serializable, ReloadGroup]
        public sealed class TextureResources
        {
        }

        [System.Serializable, ReloadGroup]
        public sealed class ShaderGraphResources
        {
        }

        [System.Serializable, ReloadGroup]
        public sealed class AssetResources
        {
        }
    }
}
