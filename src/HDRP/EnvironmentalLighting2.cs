/*
 * Drives one hidden directional light per active scene from a volume component, so that volume
 * blending controls a scene-wide environment light. When the volume system calls Override, the
 * code finds or creates a GameObject named GlobalEnvironmentLight2 and caches its Light in static
 * fields shared by every instance. Before applying anything, it can pull values from a light
 * referenced by a settings object into this component's own parameters. It then copies the blended
 * state's parameters onto the Light and its HDAdditionalLightData, and publishes the light's
 * direction and colour as global shader values. SetVolumeParameterValues and SetLightValues mirror
 * each other field for field.
 */
using System;
using System.Reflection;

using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;

namespace Brivatia.HDRP
{
    [Serializable, VolumeComponentMenu("Lighting/Environmental Lighting 2")]
    public class EnvironmentalLighting2 : VolumeComponent
    {
        /// <summary>
        /// Object which is used for storage of light values in multi-scene editing.
        /// </summary>
        public GameObjectParameter settings = new GameObjectParameter(null);

        /// <summary>
        /// The arguments are a white default, HDR on, alpha hidden, eyedropper shown and override
        /// state off; the flare and surface tints use the same set.
        /// </summary>
        public ColorParameter       colour                                          = new ColorParameter(Color.white, true, false, true, false);
        public BoolParameter        useColourTemperature                            = new BoolParameter(false);
        /// <summary>
        /// The default of 8000 is in kelvin, as Light.colorTemperature expects.
        /// </summary>
        public FloatParameter       colourTemperature                               = new FloatParameter(8000);
        /// <summary>
        /// This is written to the light's transform.forward, so it is the direction the light
        /// shines toward; the default points straight down.
        /// </summary>
        public Vector3Parameter     direction                                       = new Vector3Parameter(Vector3.down);
        public FloatParameter       intensity                                       = new FloatParameter(0.5f);
        public FloatParameter       angularDiameter                                 = new FloatParameter(0.5f);
        /// <summary>
        /// The js-prefixed parameters are only copied one to one to and from the
        /// HDAdditionalLightData fields of the same names.
        /// </summary>
        public IntParameter         jsSpecularBands                                 = new IntParameter(1);
        public IntParameter         jsDiffuseBands                                  = new IntParameter(0);
        public FloatParameter       jsDiffuseWiden                                  = new FloatParameter(0);
        public FloatParameter       jsSpecLerpToStepped                             = new FloatParameter(1);
        public FloatParameter       jsSpecLobeFocus                                 = new FloatParameter(1);
        public FloatParameter       jsSpecLobeBloom                                 = new FloatParameter(1);
        public FloatParameter       jsSpecMultiplier                                = new FloatParameter(1);
        public FloatParameter       jsShadowCut                                     = new FloatParameter(0.5f);
        public IntParameter         jsShadowCutWidth                                = new IntParameter(28);
        public BoolParameter        interactsWithSky                                = new BoolParameter(true);
        public FloatParameter       flareSize                                       = new FloatParameter(2);
        public FloatParameter       flareFallOff                                    = new FloatParameter(4);
        public ColorParameter       flareTint                                       = new ColorParameter(Color.white, true, false, true, false);
        public TextureParameter     surfaceTexture                                  = new TextureParameter(null);
        public ColorParameter       surfaceTint                                     = new ColorParameter(Color.white, true, false, true, false);
        public FloatParameter       distance                                        = new FloatParameter(150e09f); // Roughly the earth-to-sun distance in meters.
        public BoolParameter        affectsVolumetric                               = new BoolParameter(true);
        public FloatParameter       volumetricShadowDimmer                          = new FloatParameter(1);
        public FloatParameter       volumetricDimmer                                = new FloatParameter(1);
        public FloatParameter       slopeBias                                       = new FloatParameter(0.5f);
        public FloatParameter       normalBias                                      = new FloatParameter(0.75f);
        public BoolParameter        penumbraTint                                    = new BoolParameter(false);
        /// <summary>
        /// When its value is set, it supplies per-layer shadow cull distances for the light; when
        /// it is null, the light keeps its current distances.
        /// </summary>
        public LayerShadowCullingParameter shadowCullingParameter                   = new LayerShadowCullingParameter(null, false);

        /// <summary>
        /// These are static, so all instances of the component share one light and one remembered
        /// scene. The scene is nullable so the first call can tell that no scene has been seen yet.
        /// </summary>
        static Scene?    m_ActiveScene;
        static Light     m_GlobalEnvironmentLight2;
        /// <summary>
        /// Instance ID of the settings object last read by this instance; 0 means none has been
        /// read yet.
        /// </summary>
        int              m_CachedObjID;

        /// <summary>
        /// Copies a light's values into this component's parameters, the reverse of SetLightValues;
        /// the direction comes from the light's forward vector.
        /// </summary>
        void SetVolumeParameterValues(Light light)
        {
            colour.value                                    = light.color;
            useColourTemperature.value                      = light.useColorTemperature;
            colourTemperature.value                         = light.colorTemperature;
            direction.value                                 = light.transform.forward;
            intensity.value                                 = light.intensity;

            var hdlight                                     = light.GetComponent<HDAdditionalLightData>();
            // Without HD light data, only colour, temperature, direction and intensity are copied,
            // and every other parameter keeps its previous value.
            if (!hdlight)
                return;

            angularDiameter.value                           = hdlight.angularDiameter;
            jsSpecularBands.value                           = hdlight.jsSpecularBands;
            jsDiffuseBands.value                            = hdlight.jsDiffuseBands;
            jsDiffuseWiden.value                            = hdlight.jsDiffuseWiden;
            jsSpecLerpToStepped.value                       = hdlight.jsSpecLerpToStepped;
            jsSpecLobeFocus.value                           = hdlight.jsSpecLobeFocus;
            jsSpecLobeBloom.value                           = hdlight.jsSpecLobeBloom;
            jsSpecMultiplier.value                          = hdlight.jsSpecMultiplier;
            jsShadowCut.value                               = hdlight.jsShadowCut;
            jsShadowCutWidth.value                          = hdlight.jsShadowCutWidth;
            interactsWithSky.value                          = hdlight.interactsWithSky;
            flareSize.value                                 = hdlight.flareSize;
            flareFallOff.value                              = hdlight.flareFalloff;
            flareTint.value                                 = hdlight.flareTint;
            surfaceTexture.value                            = hdlight.surfaceTexture;
            surfaceTint.value                               = hdlight.surfaceTint;
            distance.value                                  = hdlight.distance;
            affectsVolumetric.value                         = hdlight.affectsVolumetric;
            volumetricShadowDimmer.value                    = hdlight.volumetricShadowDimmer;
            volumetricDimmer.value                          = hdlight.volumetricDimmer;
            slopeBias.value                                 = hdlight.slopeBias;
            normalBias.value                                = hdlight.normalBias;
            penumbraTint.value                              = hdlight.penumbraTint;
        }

        /// <summary>
        /// Applies the values of the component passed in, not this instance's own values, so
        /// Override can hand it the blended state; the target is always the shared static light.
        /// </summary>
        void SetLightValues(EnvironmentalLighting2 comp)
        {
            m_GlobalEnvironmentLight2.color                = comp.colour.value;
            m_GlobalEnvironmentLight2.useColorTemperature  = comp.useColourTemperature.value;
            m_GlobalEnvironmentLight2.colorTemperature     = comp.colourTemperature.value;
            m_GlobalEnvironmentLight2.transform.forward    = comp.direction.value;
            m_GlobalEnvironmentLight2.intensity            = comp.intensity.value;
            // Shadows are switched off on every call, whatever the source values held.
            m_GlobalEnvironmentLight2.shadows              = LightShadows.None;

            if (comp.shadowCullingParameter.value != null)
                m_GlobalEnvironmentLight2.layerShadowCullDistances = comp.shadowCullingParameter.value.GetShadowCullDistances();

            var hdlight                                 = m_GlobalEnvironmentLight2.GetComponent<HDAdditionalLightData>();
            // With no HD light data on the shared light, only the base Light values above change.
            if (!hdlight)
                return;

            hdlight.angularDiameter         = comp.angularDiameter.value;
            hdlight.jsSpecularBands         = comp.jsSpecularBands.value;
            hdlight.jsDiffuseBands          = comp.jsDiffuseBands.value;
            hdlight.jsDiffuseWiden          = comp.jsDiffuseWiden.value;
            hdlight.jsSpecLerpToStepped     = comp.jsSpecLerpToStepped.value;
            hdlight.jsSpecLobeFocus         = comp.jsSpecLobeFocus.value;
            hdlight.jsSpecLobeBloom         = comp.jsSpecLobeBloom.value;
            hdlight.jsSpecMultiplier        = comp.jsSpecMultiplier.value;
            hdlight.jsShadowCut             = comp.jsShadowCut.value;
            hdlight.jsShadowCutWidth        = comp.jsShadowCutWidth.value;
            hdlight.interactsWithSky        = comp.interactsWithSky.value;
            hdlight.flareSize               = comp.flareSize.value;
            hdlight.flareFalloff            = comp.flareFallOff.value;
            hdlight.flareTint               = comp.flareTint.value;
            // A non-null texture must be a Texture2D or the explicit cast throws; null passes
            // through as null.
            hdlight.surfaceTexture          = comp.surfaceTexture.value == null ? null : (Texture2D)comp.surfaceTexture.value;
            hdlight.surfaceTint             = comp.surfaceTint.value;
            hdlight.distance                = comp.distance.value;
            hdlight.affectsVolumetric       = comp.affectsVolumetric.value;
            hdlight.volumetricShadowDimmer  = comp.volumetricShadowDimmer.value;
            hdlight.volumetricDimmer        = comp.volumetricDimmer.value;
            hdlight.slopeBias               = comp.slopeBias.value;
            hdlight.normalBias              = comp.normalBias.value;
            hdlight.penumbraTint            = comp.penumbraTint.value;
        }

        public override void Override(VolumeComponent state, float interpFactor, bool ignoreOverrideState = false)
        {
            // Blends the parameters first, with ignoreOverrideState forced to true whatever the
            // caller passed, so state already holds the blended values when they are applied
            // below.
            base.Override(state, interpFactor, true);

            var activeScene = SceneManager.GetActiveScene();
            // Unity's == treats a destroyed Light as null, so deleting the light or changing the
            // active scene triggers a fresh lookup; otherwise the cached light is reused on each
            // call.
            if (m_GlobalEnvironmentLight2 == null || m_ActiveScene == null || activeScene != m_ActiveScene.Value)
            {
                m_ActiveScene = activeScene;
                m_GlobalEnvironmentLight2 = null;

                // GameObject.Find returns only active objects, so an inactive GameObject with this
                // name is not found and a new one is created.
                var environmentLightGoFound = GameObject.Find("GlobalEnvironmentLight2");
                if (!environmentLightGoFound)
                {
                    environmentLightGoFound = new GameObject("GlobalEnvironmentLight2");
                    m_GlobalEnvironmentLight2 = environmentLightGoFound.AddComponent<Light>();
                    environmentLightGoFound.AddComponent<HDAdditionalLightData>();
                    // A newly created light is made directional, while a found one keeps whatever
                    // type it already has.
                    m_GlobalEnvironmentLight2.type = LightType.Directional;
                }
                else
                {
                    m_GlobalEnvironmentLight2 = environmentLightGoFound.GetComponent<Light>();
                }

                // The flags apply to found and created objects alike: hidden from hierarchy and
                // inspector, not editable, and not saved with the scene.
                environmentLightGoFound.hideFlags = HideFlags.HideInHierarchy | HideFlags.HideInInspector | HideFlags.NotEditable | HideFlags.DontSave;
            }

            //light values settings using settings prefab
            if (settings.value != null)
            {
                // The settings object is read again only when it differs from the one last read;
                // for example, switching from an object with ID 1200 to one with ID -3400 rereads
                // it, while staying on the second does not. The cache is not cleared when settings
                // becomes null.
                if (m_CachedObjID == 0 || settings.value.GetInstanceID() != m_CachedObjID)
                {
                    m_CachedObjID = settings.value.GetInstanceID();

                    var components = settings.value.GetComponents<MonoBehaviour>();
                    foreach (var component in components)
                    {
                        // GetComponents can return null entries for MonoBehaviours whose script is
                        // missing, and those entries are skipped.
                        if (component == null)
                            continue;

                        var typeName = component.GetType().Name;
                        // The match is by simple type name through reflection, so a class with
                        // this name in any namespace qualifies.
                        if (typeName == "EnvironmentalLighting2Asset")
                        {
                            // GetFields without binding flags lists only public fields, both
                            // instance and static.
                            FieldInfo[] fields = component.GetType().GetFields();

                            foreach (var field in fields)
                            {
                                // Only fields declared exactly as Light count; if several exist,
                                // each is applied in turn and the one applied last wins.
                                if (field.FieldType == typeof(Light) )
                                {
                                    var light = field.GetValue(component) as Light;

                                    // Writes into this component's own parameters, not into the
                                    // blended state that is applied below. A field left
                                    // unassigned, or holding a destroyed light, is passed over.
                                    if (light)
                                        SetVolumeParameterValues(light);
                                }
                            }
                        }
                    }
                }
            }

            // The cast assumes the volume system passes a state of this same type; its values land
            // on the shared light before the shader globals are read from it.
            SetLightValues((EnvironmentalLighting2)state);

            // The globals are read back from the light, so they reflect the values just applied;
            // the colour is the light's colour without intensity folded in.
            Shader.SetGlobalVector("_GLOBAL_EnvironmentLightDir2", m_GlobalEnvironmentLight2.transform.forward);
            Shader.SetGlobalColor ("_GLOBAL_EnvironmentLightCol2", m_GlobalEnvironmentLight2.color);
        }
    }

}
