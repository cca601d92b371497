/*
 * Turns a list of layer-mask and distance pairs into a 32-entry array of shadow cull distances,
 * one per layer. The array is rebuilt whenever the asset is enabled or edited. An overload instead
 * blends the arrays of two other components.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivatia.HDRP
{
    [Serializable]
    public class LightLayerCullSetting 
    {
        public LayerMask _layerMask;
        public float _cullDistance;
    }

    [CreateAssetMenu(fileName = "LayerShadowCullingComponent1", menuName = "Brivatia/HDRP/Layer Shadow Culling Component")]
    public class LayerShadowCullingComponent : ScriptableObject
    {
        [SerializeField]
        public List<LightLayerCullSetting> lightLayerCullSettings = new List<LightLayerCullSetting>();

        /// <summary>
        /// The index is the layer number, and layers that no entry covers stay at 0.
        /// </summary>
        private float[] m_shadowCullDistances = new float[32];

        private void OnValidate()
        {
            GenerateShadowCullingArray();
        }

        /// <summary>
        /// The distance array is not serialized and OnValidate runs only in the editor, so a loaded
        /// asset builds it here.
        /// </summary>
        private void OnEnable()
        {
            GenerateShadowCullingArray();
        }

        public void GenerateShadowCullingArray()
        {
            Array.Clear(m_shadowCullDistances, 0, 32);
            for (int i = 0; i < lightLayerCullSettings.Count; i++)
            {
                for (int layer = 0; layer < 32; layer++)
                {
                    // This is true when the layer's bit is set in the mask. Overlapping entries
                    // keep the larger distance: masks 0b101 at 50 and 0b100 at 80 give layer 0 =
                    // 50, layer 2 = 80 and layer 1 = 0.
                    if ((int)lightLayerCullSettings[i]._layerMask == ((int)lightLayerCullSettings[i]._layerMask | (1 << layer)))
                    {
                        m_shadowCullDistances[layer] = Mathf.Max(lightLayerCullSettings[i]._cullDistance, m_shadowCullDistances[layer]);
                    }
                }
            }
        }

        public void GenerateShadowCullingArray(LayerShadowCullingComponent from, LayerShadowCullingComponent to, float lerpVal)
        {
            for (int layer = 0; layer < 32; layer++)
            {
                // This reads the other assets' arrays as they stand, and Mathf.Lerp clamps lerpVal
                // to 0..1. The blend lasts until this asset rebuilds from its own list.
                m_shadowCullDistances[layer] = Mathf.Lerp(from.GetShadowCullDistance(layer), to.GetShadowCullDistance(layer), lerpVal);
            }
        }

        public float GetShadowCullDistance(int index)
        {
            return m_shadowCullDistances[index];
        }

        public float[] GetShadowCullDistances()
        {
            // Returns the live array, which later rebuilds overwrite in place.
            return m_shadowCullDistances;
        }
    }
}
