// A stand-in for Unity's High Definition Render Pipeline as customised for this project, not HDRP:
// the light data and the sky framework as the scripts in src/ call them.
using System;

namespace UnityEngine.Rendering.HighDefinition
{
    /// <summary>
    /// A value taken from the pipeline's quality level, or from @override when useOverride is set.
    /// </summary>
    public sealed class ScalableSettingValue<T>
    {
        public int level;
        public bool useOverride;
        public T @override;
    }

    public class HDAdditionalLightData : MonoBehaviour
    {
        public float angularDiameter = 0.5f;
        public int jsSpecularBands = 1;
        public int jsDiffuseBands;
        public float jsDiffuseWiden;
        public float jsSpecLerpToStepped = 1f;
        public float jsSpecLobeFocus = 1f;
        public float jsSpecLobeBloom = 1f;
        public float jsSpecMultiplier = 1f;
        public float jsShadowCut = 0.5f;
        public int jsShadowCutWidth = 28;
        public bool interactsWithSky = true;
        public float flareSize = 2f;
        public float flareFalloff = 4f;
        public Color flareTint = Color.white;
        public Texture2D surfaceTexture;
        public Color surfaceTint = Color.white;
        public float distance = 150000000000f;
        public bool affectsVolumetric = true;
        public float volumetricShadowDimmer = 1f;
        public float volumetricDimmer = 1f;
        public ScalableSettingValue<int> shadowResolution = new ScalableSettingValue<int>();
        public ScalableSettingValue<bool> useContactShadow = new ScalableSettingValue<bool>();
        public float slopeBias = 0.5f;
        public float normalBias = 0.75f;
        public float shadowDimmer = 1f;
        public Color shadowTint = Color.black;
        public bool penumbraTint;
    }

    public sealed class SkyUniqueID : Attribute
    {
        public SkyUniqueID(int uniqueID) { }
    }

    public abstract class SkySettings : VolumeComponent
    {
        public FloatParameter multiplier = new FloatParameter(1f);

        public override int GetHashCode()
        {
            unchecked
            {
                return 13 * 23 + multiplier.GetHashCode();
            }
        }

        /// <summary>
        /// The pipeline makes one renderer of this type for the sky.
        /// </summary>
        public abstract Type GetSkyRendererType();
    }

    public sealed class DebugDisplaySettings
    {
    }

    public sealed class BuiltinSkyParameters
    {
        public SkySettings skySettings;
        public DebugDisplaySettings debugSettings;
        public Matrix4x4 pixelCoordToViewDirMatrix;
        public Light sunLight;
        public CommandBuffer commandBuffer;
    }

    public abstract class SkyRenderer
    {
        public abstract void Build();
        public abstract void Cleanup();
        public abstract void RenderSky(BuiltinSkyParameters builtinParams, bool renderForCubemap, bool renderSunDisk);

        protected float GetSkyIntensity(SkySettings skySettings, DebugDisplaySettings debugSettings)
        {
            return skySettings.multiplier.value;
        }
    }
}
