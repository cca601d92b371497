/*
 * Tests that blending EnvironmentalLighting and EnvironmentalLighting2 volume components through
 * Host.Blend drives a directional light named GlobalEnvironmentLight or GlobalEnvironmentLight2.
 * The blend also publishes that light's direction and colour as global shader values. Each test
 * builds a defaults component and one weighted volume, blends them, then finds the light by name
 * and checks its Light and HDAdditionalLightData fields. Settings components that carry a
 * reference light are built by reflection and show which of that light's values reach the driven
 * light. A light already in the scene is adopted and marked HideAndDontSave instead of being
 * replaced.
 */
using System.Collections.Generic;
using Brivatia.Example;
using Brivatia.HDRP;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using Xunit;

namespace Brivatia.Tests
{
    public class EnvironmentalLightingTests
    {
        public EnvironmentalLightingTests()
        {
            // The scripts look their light up again in a new active scene, so each test has its own.
            SceneManager.SetActiveScene(SceneManager.CreateScene("Test"));
        }

        /// <summary>
        /// Creates an unattached instance of a volume component type; the tests fill its parameters
        /// directly and pass it to Host.Blend.
        /// </summary>
        static T Volume<T>() where T : ScriptableObject
        {
            return ScriptableObject.CreateInstance<T>();
        }

        /// <summary>
        /// Looks the light up by GameObject name. GameObject.Find returns null when no object has
        /// that name, and the GetComponent call then throws.
        /// </summary>
        static Light FindLight(string name)
        {
            return GameObject.Find(name).GetComponent<Light>();
        }

        /// <summary>
        /// Adds a TAsset component and writes its referenceLight field by reflection. This needs a
        /// public instance field of exactly that name on TAsset, because GetField returns null
        /// otherwise and SetValue then throws. Passing null leaves the field unassigned.
        /// </summary>
        static GameObject Settings<TAsset>(Light referenceLight) where TAsset : MonoBehaviour
        {
            var settingsObj = new GameObject("Settings");
            settingsObj.AddComponent<TAsset>().GetType().GetField("referenceLight").SetValue(settingsObj.GetComponent<TAsset>(), referenceLight);
            return settingsObj;
        }

        /// <summary>
        /// Builds a reference light whose intensity 4, forward +X and 7 diffuse bands are the
        /// values the settings tests expect to see on the driven light. The two levels default to
        /// 0, so only the level test has to pass them.
        /// </summary>
        static Light ReferenceLight(Color colour, int shadowLevel = 0, int contactShadowLevel = 0)
        {
            var lightObj = new GameObject("Reference");
            var light = lightObj.AddComponent<Light>();
            light.color = colour;
            light.intensity = 4f;
            light.transform.forward = new Vector3(1f, 0f, 0f);
            var hdLightData = lightObj.AddComponent<HDAdditionalLightData>();
            hdLightData.jsDiffuseBands = 7;
            hdLightData.shadowResolution.level = shadowLevel;
            hdLightData.useContactShadow.level = contactShadowLevel;
            return light;
        }

        /// <summary>
        /// Compares vectors component by component to three decimal places, because normalised
        /// directions and vectors read back from shader globals are not exact.
        /// </summary>
        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.Equal(expected.x, actual.x, 3);
            Assert.Equal(expected.y, actual.y, 3);
            Assert.Equal(expected.z, actual.z, 3);
        }

        [Fact]
        public void VolumeDrivesTheLightAndPublishesItsDirectionAndColour()
        {
            var culling = ScriptableObject.CreateInstance<LayerShadowCullingComponent>();
            // The mask 1 << 2 is 4 and selects layer 2 only, so the generated array should hold 50
            // at index 2, which is the entry checked on the light's layerShadowCullDistances.
            culling.lightLayerCullSettings = new List<LightLayerCullSetting> { new LightLayerCullSetting { _layerMask = 1 << 2, _cullDistance = 50f } };
            culling.GenerateShadowCullingArray();
            var defaults = Volume<EnvironmentalLighting>();
            // The culling asset sits on the defaults component, not on the weighted volume, yet
            // its distances still reach the light.
            defaults.shadowCullingParameter.value = culling;
            var volume = Volume<EnvironmentalLighting>();
            volume.colour.value = new Color(1f, 0f, 0f);
            volume.intensity.value = 2f;
            volume.direction.value = new Vector3(0f, 0f, 2f);
            volume.jsShadowCutWidth.value = 100;
            volume.useContactShadows.value = true;

            // Weight 0.5: per channel, the expected colour (1, 0.5, 0.5) lies exactly halfway
            // between white and the volume's red.
            Host.Blend(defaults, (volume, 0.5f));

            var light = FindLight("GlobalEnvironmentLight");
            Assert.Equal(LightType.Directional, light.type);
            Assert.Equal(new Color(1f, 0.5f, 0.5f), light.color);
            Assert.Equal(1.25f, light.intensity);
            AssertNear(new Vector3(0f, -1f, 2f).normalized, light.transform.forward);
            Assert.Equal(LightShadows.Hard, light.shadows);
            Assert.Equal(50f, light.layerShadowCullDistances[2]);
            var hdLightData = light.GetComponent<HDAdditionalLightData>();
            // The volume asks for a cut width of 100, but the light is expected to hold 64. It is
            // also expected to hold a shadow resolution level of 2, which this test never sets.
            Assert.Equal(64, hdLightData.jsShadowCutWidth);
            Assert.Equal(2, hdLightData.shadowResolution.level);
            Assert.Equal(1, hdLightData.useContactShadow.level);
            Assert.True(hdLightData.useContactShadow.@override);
            // The shader globals are compared with the light's own values, so they follow the
            // light as blended rather than the raw volume parameters.
            AssertNear(light.transform.forward, Shader.GetGlobalVector("_GLOBAL_EnvironmentLightDir1"));
            Assert.Equal(light.color, Shader.GetGlobalColor("_GLOBAL_EnvironmentLightCol1"));
        }

        [Fact]
        public void SettingsObjectReachesTheLightThroughTheStack()
        {
            var defaults = Volume<EnvironmentalLighting>();
            var volume = Volume<EnvironmentalLighting>();
            volume.settings.value = Settings<EnvironmentalLightingAsset>(ReferenceLight(new Color(0f, 1f, 0f)));

            // Weight 1 gives this volume full weight, and the assertions are made only after a
            // second identical blend.
            Host.Blend(defaults, (volume, 1f));
            Host.Blend(defaults, (volume, 1f));

            var light = FindLight("GlobalEnvironmentLight");
            Assert.Equal(new Color(0f, 1f, 0f), light.color);
            Assert.Equal(4f, light.intensity);
            // Intensity 4, forward +X and 7 bands all come from the reference light; the volume's
            // own colour, intensity and direction parameters are never set here.
            AssertNear(new Vector3(1f, 0f, 0f), light.transform.forward);
            Assert.Equal(7, light.GetComponent<HDAdditionalLightData>().jsDiffuseBands);
            Assert.Equal(new Color(0f, 1f, 0f), Shader.GetGlobalColor("_GLOBAL_EnvironmentLightCol1"));
        }

        [Fact]
        public void Volume2DrivesTheSecondLightWithShadowsOff()
        {
            // A light with the expected name is made up front with soft shadows, so the test can
            // check that it is adopted rather than replaced and that its shadows are switched off.
            var existing = new GameObject("GlobalEnvironmentLight2").AddComponent<Light>();
            existing.shadows = LightShadows.Soft;
            var volume = Volume<EnvironmentalLighting2>();
            volume.colour.value = new Color(0f, 0f, 1f);
            volume.intensity.value = 3f;
            volume.direction.value = new Vector3(0f, 0f, -1f);

            Host.Blend(Volume<EnvironmentalLighting2>(), (volume, 1f));

            var light = FindLight("GlobalEnvironmentLight2");
            Assert.Same(existing, light);
            Assert.Equal(new Color(0f, 0f, 1f), light.color);
            Assert.Equal(3f, light.intensity);
            Assert.Equal(LightShadows.None, light.shadows);
            // The direction (0, 0, -1) is already unit length, so it is expected unchanged in the
            // shader global.
            AssertNear(new Vector3(0f, 0f, -1f), Shader.GetGlobalVector("_GLOBAL_EnvironmentLightDir2"));
            Assert.Equal(new Color(0f, 0f, 1f), Shader.GetGlobalColor("_GLOBAL_EnvironmentLightCol2"));
        }

        [Fact]
        public void Settings2ObjectReachesTheSecondLightThroughTheStack()
        {
            var volume = Volume<EnvironmentalLighting2>();
            // A settings object whose light is unassigned is passed over.
            volume.settings.value = Settings<EnvironmentalLighting2Asset>(null);
            // This first blend, with no reference light assigned, must complete without throwing;
            // its result is not checked.
            Host.Blend(Volume<EnvironmentalLighting2>(), (volume, 1f));
            // A fresh settings object is assigned afterwards, and the yellow reference light is
            // read from it even though a settings object was seen before.
            volume.settings.value = Settings<EnvironmentalLighting2Asset>(ReferenceLight(new Color(1f, 1f, 0f)));

            Host.Blend(Volume<EnvironmentalLighting2>(), (volume, 1f));
            Host.Blend(Volume<EnvironmentalLighting2>(), (volume, 1f));

            var light = FindLight("GlobalEnvironmentLight2");
            Assert.Equal(new Color(1f, 1f, 0f), light.color);
            Assert.Equal(4f, light.intensity);
            Assert.Equal(7, light.GetComponent<HDAdditionalLightData>().jsDiffuseBands);
            Assert.Equal(new Color(1f, 1f, 0f), Shader.GetGlobalColor("_GLOBAL_EnvironmentLightCol2"));
        }

        [Fact]
        public void LightIsFoundOrCreatedAndLookedUpAgainAfterASceneChangeOrDestroy()
        {
            // A 32-entry distances array is given to the adopted light. With no culling asset in
            // the stack, the test can then check that the very same array instance is still there.
            var existing = new GameObject("GlobalEnvironmentLight").AddComponent<Light>();
            var distances = new float[32];
            existing.layerShadowCullDistances = distances;
            var defaults = Volume<EnvironmentalLighting>();

            Host.Blend(defaults, (Volume<EnvironmentalLighting>(), 1f));
            Assert.Same(existing, FindLight("GlobalEnvironmentLight"));
            Assert.Equal(HideFlags.HideAndDontSave, existing.gameObject.hideFlags);
            // Without a culling asset the light keeps its own distances.
            Assert.Same(distances, existing.layerShadowCullDistances);

            // Under a new active scene the next blend creates a new directional light with HD data
            // instead of reusing the light in the old scene.
            SceneManager.SetActiveScene(SceneManager.CreateScene("Other"));
            Host.Blend(defaults, (Volume<EnvironmentalLighting>(), 1f));
            var created = FindLight("GlobalEnvironmentLight");
            Assert.NotSame(existing, created);
            Assert.Equal(LightType.Directional, created.type);
            Assert.NotNull(created.GetComponent<HDAdditionalLightData>());

            // After the light is destroyed, the next blend must produce one again. The
            // Light-to-bool conversion is true only for a live object.
            Object.DestroyImmediate(created.gameObject);
            Host.Blend(defaults, (Volume<EnvironmentalLighting>(), 1f));
            Assert.True(FindLight("GlobalEnvironmentLight"));
        }

        [Fact]
        public void SettingsObjectIsReadOncePerAssignedObject()
        {
            var defaults = Volume<EnvironmentalLighting2>();
            var volume = Volume<EnvironmentalLighting2>();
            var reference = ReferenceLight(new Color(0f, 1f, 0f));
            volume.settings.value = Settings<EnvironmentalLighting2Asset>(reference);
            Host.Blend(defaults, (volume, 1f));

            // Changing the reference light after its settings object has been read has no effect:
            // two more blends later the light is still green.
            reference.color = new Color(1f, 0f, 0f);
            Host.Blend(defaults, (volume, 1f));
            Host.Blend(defaults, (volume, 1f));
            Assert.Equal(new Color(0f, 1f, 0f), FindLight("GlobalEnvironmentLight2").color);

            // A new settings object is read again, so blue arrives after it.
            volume.settings.value = Settings<EnvironmentalLighting2Asset>(ReferenceLight(new Color(0f, 0f, 1f)));
            Host.Blend(defaults, (volume, 1f));
            Host.Blend(defaults, (volume, 1f));
            Assert.Equal(new Color(0f, 0f, 1f), FindLight("GlobalEnvironmentLight2").color);
        }

        [Fact]
        public void ShadowAndContactShadowLevelsOfAReferenceLightCarryOver()
        {
            var volume = Volume<EnvironmentalLighting>();
            // Shadow level 3 and contact shadow level 0 on the reference light are expected to
            // appear unchanged on the driven light.
            volume.settings.value = Settings<EnvironmentalLightingAsset>(ReferenceLight(Color.white, 3, 0));

            Host.Blend(Volume<EnvironmentalLighting>(), (volume, 1f));
            Host.Blend(Volume<EnvironmentalLighting>(), (volume, 1f));

            var hdLightData = FindLight("GlobalEnvironmentLight").GetComponent<HDAdditionalLightData>();
            Assert.Equal(3, hdLightData.shadowResolution.level);
            Assert.Equal(0, hdLightData.useContactShadow.level);
        }
    }
}
