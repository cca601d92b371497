/*
 * Drives one shared directional light from the volume system. Each time a volume blend applies
 * this component, Override finds or creates a hidden GameObject named GlobalEnvironmentLight. It
 * copies the blended parameter values onto that object's Light and HDAdditionalLightData, then
 * publishes the light's direction and colour as global shader values. An optional settings
 * GameObject can instead seed the parameters: a Light field on its EnvironmentalLightingAsset
 * behaviour is found by reflection, and that light's values are copied back into the parameters.
 * The light reference and its scene are static, so every instance of this component shares them.
 */
using System;
using System.Reflection;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
 
namespace Brivatia.HDRP
{
    /// <summary>
    /// Each parameter mirrors a Light or HDAdditionalLightData property. SetVolumeParameterValues
    /// reads a light into the parameters and SetLightValues writes parameters onto the light, so
    /// the two lists must be kept in step.
    /// </summary>
    [Serializable, VolumeComponentMenu("Lighting/Environmental Lighting")]
    public class EnvironmentalLighting : VolumeComponent
    {
        /// <summary>
        /// Optional object whose EnvironmentalLightingAsset behaviour supplies a Light to read
        /// from; while it is null the parameters are used as they stand.
        /// </summary>
        public GameObjectParameter settings = new GameObjectParameter(null);

        //Light Settings
        public ColorParameter       colour                  = new ColorParameter(Color.white, true, false, true, false);
        public BoolParameter        useColourTemperature    = new BoolParameter(false);
        /// <summary>
        /// The clamped parameter kinds limit every assigned value, including ones read from a
        /// light, so a light at 500 K is read in as 1000 and written back that way.
        /// </summary>
        public ClampedFloatParameter colourTemperature      = new ClampedFloatParameter(8000, 1000, 20000);
        public Vector3Parameter     direction               = new Vector3Parameter(Vector3.down);
        public FloatParameter       intensity               = new FloatParameter(.5f);
        public FloatParameter       shadowStrength          = new FloatParameter(.5f);
        public FloatParameter       shadowBias              = new FloatParameter(.05f);
        /// <summary>
        /// Narrow range: a light with a normal bias of 0.1 is read in as 0.3, and 0.3 is what
        /// SetLightValues writes back to it.
        /// </summary>
        public ClampedFloatParameter shadowNormalBias       = new ClampedFloatParameter(.4f, 0.3f, 0.7f);
        public FloatParameter       shadowNearPlane         = new FloatParameter(.2f);
        /// <summary>
        /// Only on or off is kept: a soft-shadowed light reads as true and is written back with
        /// hard shadows.
        /// </summary>
        public BoolParameter        shadowsEnabled          = new BoolParameter(true);
        
        //AdditionalLightData
        public FloatParameter           angularDiameter         = new FloatParameter(.5f);
        /// <summary>
        /// These and the following fields are copied to and from HDAdditionalLightData members of
        /// the same names; the ranges here clamp values read from a light.
        /// </summary>
        public ClampedIntParameter      jsSpecularBands         = new ClampedIntParameter(1, 0, 32);
        public ClampedIntParameter      jsDiffuseBands          = new ClampedIntParameter(0, 0, 32);
        public ClampedFloatParameter    jsDiffuseWiden          = new ClampedFloatParameter(0, 0, 1);
        public ClampedFloatParameter    jsSpecLerpToStepped     = new ClampedFloatParameter(1, 0, 1);
        public ClampedFloatParameter    jsSpecLobeFocus         = new ClampedFloatParameter(1, 0, 6);
        public ClampedFloatParameter    jsSpecLobeBloom         = new ClampedFloatParameter(1, 0, 6);
        public ClampedFloatParameter    jsSpecMultiplier        = new ClampedFloatParameter(1, 0, 12);
        public ClampedFloatParameter    jsShadowCut             = new ClampedFloatParameter(0.5f, 0, 1);
        public ClampedIntParameter      jsShadowCutWidth        = new ClampedIntParameter(28, 0, 500);
        public BoolParameter            interactsWithSky        = new BoolParameter(true);
        public FloatParameter           flareSize               = new FloatParameter(2f);
        public FloatParameter           flareFallOff            = new FloatParameter(4f);
        public ColorParameter           flareTint               = new ColorParameter(Color.white, true, false, true, false);
        public TextureParameter         surfaceTexture          = new TextureParameter(null);
        public ColorParameter           surfaceTint             = new ColorParameter(Color.white, true, false, true, false);
        public FloatParameter           distance                = new FloatParameter(150000000000);
        public BoolParameter            affectsVolumetric       = new BoolParameter(true);
        public ClampedFloatParameter    volumetricShadowDimmer  = new ClampedFloatParameter(1, 0, 1);
        public ClampedFloatParameter    volumetricDimmer        = new ClampedFloatParameter(1, 0, 1);
        /// <summary>
        /// Holds the enum, which is one above the level index HDRP stores; both conversion methods
        /// apply the offset.
        /// </summary>
        public ShadowResolutionParameter shadowResolution       = new ShadowResolutionParameter(ShadowResolutionEnum.High);
        public BoolParameter            useContactShadows       = new BoolParameter(false); 
        public ContactShadowParameter   contactShadowLevel      = new ContactShadowParameter(ContactShadowEnum.Medium);
        public FloatParameter           slopeBias               = new FloatParameter(.5f);
        public FloatParameter           normalBias              = new FloatParameter(.75f);
        public ClampedFloatParameter    shadowDimmer            = new ClampedFloatParameter(1, 0, 1);
        public ColorParameter           shadowTint              = new ColorParameter(Color.black, true, false, true, false);
        public BoolParameter            penumbraTint            = new BoolParameter(false);
        /// <summary>
        /// When this is null, SetLightValues leaves the light's per-layer shadow cull distances as
        /// they were.
        /// </summary>
        public LayerShadowCullingParameter shadowCullingParameter = new LayerShadowCullingParameter(null);

        /// <summary>
        /// Static, so all instances write to the same light; cleared and looked up again whenever
        /// Override sees a different active scene.
        /// </summary>
        private static Light m_GlobalEnvironmentLight = null;
        /// <summary>
        /// Nullable so that the first Override call counts as a scene change.
        /// </summary>
        private static Scene? m_ActiveScene = null;
        /// <summary>
        /// Instance ID of the settings object last read. While it stays the same, the settings
        /// light is not read again, so later edits to that light are not picked up until another
        /// object is assigned.
        /// </summary>
        private int m_CachedObjID = 0;

        /// <summary>
        /// Reads a light into this component's own parameters. Base Light properties are always
        /// copied; the HDRP ones only when the light has an HDAdditionalLightData, otherwise those
        /// parameters keep their earlier values.
        /// </summary>
        private void SetVolumeParameterValues(Light light)
        {
            colour.value = light.color;
            useColourTemperature.value = light.useColorTemperature;
            colourTemperature.value = light.colorTemperature;
            direction.value = light.transform.forward;
            intensity.value = light.intensity;
            shadowStrength.value = light.shadowStrength;
            shadowBias.value = light.shadowBias;
            shadowNormalBias.value = light.shadowNormalBias;
            shadowNearPlane.value = light.shadowNearPlane;
            shadowsEnabled.value = light.shadows != LightShadows.None;

            var hdLightData = light.GetComponent<HDAdditionalLightData>();
            if (hdLightData)
            {
                angularDiameter.value = hdLightData.angularDiameter;
                jsSpecularBands.value = hdLightData.jsSpecularBands;
                jsDiffuseBands.value = hdLightData.jsDiffuseBands;
                jsDiffuseWiden.value = hdLightData.jsDiffuseWiden;
                jsSpecLerpToStepped.value = hdLightData.jsSpecLerpToStepped;
                jsSpecLobeFocus.value = hdLightData.jsSpecLobeFocus;
                jsSpecLobeBloom.value = hdLightData.jsSpecLobeBloom;
                jsSpecMultiplier.value = hdLightData.jsSpecMultiplier;
                jsShadowCut.value = hdLightData.jsShadowCut;
                jsShadowCutWidth.value = hdLightData.jsShadowCutWidth;
                interactsWithSky.value = hdLightData.interactsWithSky;
                flareSize.value = hdLightData.flareSize;
                flareFallOff.value = hdLightData.flareFalloff;
                flareTint.value = hdLightData.flareTint;
                surfaceTexture.value = hdLightData.surfaceTexture;
                surfaceTint.value = hdLightData.surfaceTint;
                distance.value = hdLightData.distance;
                affectsVolumetric.value = hdLightData.affectsVolumetric;
                volumetricShadowDimmer.value = hdLightData.volumetricShadowDimmer;
                volumetricDimmer.value = hdLightData.volumetricDimmer;

                // Only these two parameters have their override state cleared here; the others
                // keep whatever state they already had.
                shadowResolution.overrideState = false;
                // Enum value is the stored level plus one, matching the minus one in SetLightValues,
                // so a stored level of 2 becomes enum value 3 and is written back as level 2.
                shadowResolution.value = (ShadowResolutionEnum)(hdLightData.shadowResolution.level + 1);
                // The @ is needed because override is a C# keyword; the member is the light's own
                // contact shadow toggle.
                useContactShadows.value = hdLightData.useContactShadow.@override;
                useContactShadows.overrideState = false;
                // Same offset as for shadow resolution: level 1 becomes enum value 2.
                contactShadowLevel.value = (ContactShadowEnum)(hdLightData.useContactShadow.level + 1);
                slopeBias.value = hdLightData.slopeBias;
                normalBias.value = hdLightData.normalBias;
                shadowDimmer.value = hdLightData.shadowDimmer;
                shadowTint.value = hdLightData.shadowTint;
                penumbraTint.value = hdLightData.penumbraTint;
            }
        }

        /// <summary>
        /// Writes comp's parameters onto the shared light and its HDRP data. It requires
        /// m_GlobalEnvironmentLight to be set, which Override ensures first. comp is the blended
        /// state passed to Override, not necessarily this instance.
        /// </summary>
        private void SetLightValues(EnvironmentalLighting comp)
        {
            m_GlobalEnvironmentLight.color = comp.colour.value;
            m_GlobalEnvironmentLight.useColorTemperature = comp.useColourTemperature.value;
            m_GlobalEnvironmentLight.colorTemperature = comp.colourTemperature.value;
            // Setting forward rotates the light's transform so it points along the stored
            // direction.
            m_GlobalEnvironmentLight.transform.forward = comp.direction.value;
            m_GlobalEnvironmentLight.intensity = comp.intensity.value;
            m_GlobalEnvironmentLight.shadowStrength = comp.shadowStrength.value;
            m_GlobalEnvironmentLight.shadowBias = comp.shadowBias.value;
            m_GlobalEnvironmentLight.shadowNormalBias = comp.shadowNormalBias.value;
            m_GlobalEnvironmentLight.shadowNearPlane = comp.shadowNearPlane.value;
            m_GlobalEnvironmentLight.shadows = comp.shadowsEnabled.value ? LightShadows.Hard : LightShadows.None;
            

            if (comp.shadowCullingParameter.value != null)
            {
                m_GlobalEnvironmentLight.layerShadowCullDistances = comp.shadowCullingParameter.value.GetShadowCullDistances();
            }

            var hdLightData = m_GlobalEnvironmentLight.GetComponent<HDAdditionalLightData>();
            if (hdLightData)
            {
                hdLightData.angularDiameter = comp.angularDiameter.value;
                hdLightData.jsSpecularBands = comp.jsSpecularBands.value;
                hdLightData.jsDiffuseBands = comp.jsDiffuseBands.value;
                hdLightData.jsDiffuseWiden = comp.jsDiffuseWiden.value;
                hdLightData.jsSpecLerpToStepped = comp.jsSpecLerpToStepped.value;
                hdLightData.jsSpecLobeFocus = comp.jsSpecLobeFocus.value;
                hdLightData.jsSpecLobeBloom = comp.jsSpecLobeBloom.value;
                hdLightData.jsSpecMultiplier = comp.jsSpecMultiplier.value;
                hdLightData.jsShadowCut = comp.jsShadowCut.value;
                hdLightData.jsShadowCutWidth = comp.jsShadowCutWidth.value;
                hdLightData.interactsWithSky = comp.interactsWithSky.value;
                hdLightData.flareSize = comp.flareSize.value;
                hdLightData.flareFalloff = comp.flareFallOff.value;
                hdLightData.flareTint = comp.flareTint.value;
                // The explicit cast requires a Texture2D; any other texture type held by the
                // parameter makes it throw InvalidCastException.
                hdLightData.surfaceTexture = comp.surfaceTexture.value == null ? null : (Texture2D)comp.surfaceTexture.value;
                hdLightData.surfaceTint = comp.surfaceTint.value;
                hdLightData.distance = comp.distance.value;
                hdLightData.affectsVolumetric = comp.affectsVolumetric.value;
                hdLightData.volumetricShadowDimmer = comp.volumetricShadowDimmer.value;
                hdLightData.volumetricDimmer = comp.volumetricDimmer.value;
                // With useOverride off, HDRP resolves the value from the quality level written on
                // the next line rather than from a custom value.
                hdLightData.shadowResolution.useOverride = false;
                hdLightData.shadowResolution.level = (int)comp.shadowResolution.value - 1;
                hdLightData.useContactShadow.useOverride = false;
                hdLightData.useContactShadow.@override = comp.useContactShadows.value;
                hdLightData.useContactShadow.level = (int)comp.contactShadowLevel.value - 1;
                hdLightData.slopeBias = comp.slopeBias.value;
                hdLightData.normalBias = comp.normalBias.value;
                hdLightData.shadowDimmer = comp.shadowDimmer.value;
                hdLightData.shadowTint = comp.shadowTint.value;
                hdLightData.penumbraTint = comp.penumbraTint.value;
            }
        }

        /// <summary>
        /// Called by the volume system to blend this component into state; the caller's
        /// ignoreOverrideState is replaced by true. The order matters: the blend runs first, then
        /// the shared light is found or made, then the settings object may refresh this component's
        /// parameters, and only then is state written to the light and shader globals.
        /// </summary>
        public override void Override(VolumeComponent state, float interpFactor, bool ignoreOverrideState = false)
        {
            base.Override(state, interpFactor, true);
            
            //Scene switching check
            Scene currScene = SceneManager.GetActiveScene();
            // The light is looked up again on the first call, when it is missing or destroyed
            // (Unity's null test), or when the active scene differs from the one recorded.
            if (m_GlobalEnvironmentLight == null || m_ActiveScene == null || currScene != m_ActiveScene)
            {
                m_ActiveScene = currScene;
                m_GlobalEnvironmentLight      = null;
                // An object with this exact name is reused if one is found; otherwise a new
                // directional light with HDRP data is built.
                GameObject lightObj = GameObject.Find("GlobalEnvironmentLight");
                if (!lightObj)
                {
                    lightObj = new GameObject("GlobalEnvironmentLight");
                    m_GlobalEnvironmentLight      = lightObj.AddComponent<Light>();
                    lightObj.AddComponent<HDAdditionalLightData>();
                    m_GlobalEnvironmentLight.type = LightType.Directional;
                }
                else
                {
                    m_GlobalEnvironmentLight = lightObj.GetComponent<Light>();
                }
                // Applied to found objects as well as new ones, keeping the light out of the
                // hierarchy view and out of saved scenes.
                lightObj.hideFlags = HideFlags.HideAndDontSave;
            }
            
            //Settings priority first
            if (settings.value != null)
            {
                // Reads the settings light only when the assigned object differs from the one read
                // last time.
                if (m_CachedObjID == 0 || settings.value.GetInstanceID() != m_CachedObjID)
                {
                    m_CachedObjID = settings.value.GetInstanceID();
                    // Every matching behaviour is read in turn, so a later one overwrites values
                    // copied from an earlier one.
                    foreach (var comp in settings.value.GetComponents(typeof(MonoBehaviour)))
                    {
                        //Check to make sure that the MonoBehaviour script type is correct
                        if (!comp || comp.GetType().Name != "EnvironmentalLightingAsset")
                            continue;
                        // GetFields with no binding flags returns only public fields, so a private
                        // Light field is not seen.
                        FieldInfo[] fields = comp.GetType().GetFields();

                        for (int i = 0; i < fields.Length; i++)
                        {
                            // Every public Light field is copied in declaration order, so when
                            // there are several the last one wins. A null field, or a destroyed
                            // light, is passed over.
                            if (fields[i].FieldType == typeof(Light))
                            {
                                var light = fields[i].GetValue(comp) as Light;
                                if (light)
                                    SetVolumeParameterValues(light);
                            }
                        }
                    }
                }
            }
            // state must be an EnvironmentalLighting or the cast throws. Values copied from the
            // settings light went into this component after base.Override, so they reach state on
            // a later call.
            SetLightValues((EnvironmentalLighting)state);

            // Shaders read the final light direction and colour from these globals; the colour is
            // Light.color as set, without intensity or colour temperature applied.
            Shader.SetGlobalVector("_GLOBAL_EnvironmentLightDir1", m_GlobalEnvironmentLight.transform.forward);
            Shader.SetGlobalColor("_GLOBAL_EnvironmentLightCol1", m_GlobalEnvironmentLight.color);
        }
    }
}
