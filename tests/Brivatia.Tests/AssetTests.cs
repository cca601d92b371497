using System.Collections.Generic;
using System.Globalization;
using Brivatia.Example;
using Brivatia.HDRP;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Brivatia.Tests
{
    public class AssetTests
    {
        static LayerShadowCullingComponent Culling(params (int layerMask, float cullDistance)[] settings)
        {
            var asset = ScriptableObject.CreateInstance<LayerShadowCullingComponent>();
            asset.lightLayerCullSettings = new List<LightLayerCullSetting>();
            foreach (var setting in settings)
                asset.lightLayerCullSettings.Add(new LightLayerCullSetting { _layerMask = setting.layerMask, _cullDistance = setting.cullDistance });
            asset.GenerateShadowCullingArray();
            return asset;
        }

        [Fact]
        public void GradientEvaluatesTheCosinePaletteAndPacksItsCoefficients()
        {
            var gradient = ScriptableObject.CreateInstance<GradientCoefficients>();

            // Red at t = 0 is 0.5 + 0.5 * cos(0); green and blue are a third and two thirds of a turn on.
            var colour = gradient.Evaluate(0f);
            Assert.Equal(1f, colour.r, 4);
            Assert.Equal(0.25f, colour.g, 3);
            Assert.Equal(0.25f, colour.b, 3);
            Assert.Equal(0f, gradient.Evaluate(0.5f).r, 4);
            var packed = gradient.Packed4x4;
            Assert.Equal(0.5f, packed[0, 0]);
            Assert.Equal(1f, packed[2, 2]);
            Assert.Equal(0.6667f, packed[2, 3]);
            Assert.Equal(0.3333f * 2 * Mathf.PI, gradient.CoeffsD2.y, 4);
        }

        [Fact]
        public void ClipboardRowsAreTransposedIntoTheChannelsOnlyWhenFourAreGiven()
        {
            var gradient = ScriptableObject.CreateInstance<GradientCoefficients>();
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                GUIUtility.systemCopyBuffer = "[1 2 3] [4 5 6] [7 8 9] [0.5 -0.25 0.75]";
                gradient.TryParseConfigFromClipboard();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(new Vector4(1f, 4f, 7f, 0.5f), gradient.CoeffRed);
            Assert.Equal(new Vector4(2f, 5f, 8f, -0.25f), gradient.CoeffGreen);
            Assert.Equal(new Vector4(3f, 6f, 9f, 0.75f), gradient.CoeffBlue);

            GUIUtility.systemCopyBuffer = "";
            gradient.TryParseConfigFromClipboard();
            GUIUtility.systemCopyBuffer = "[0 0 0] [0 0 0] [0 0 0]";
            gradient.TryParseConfigFromClipboard();
            Assert.Equal(new Vector4(1f, 4f, 7f, 0.5f), gradient.CoeffRed);
        }

        [Fact]
        public void CosineGradientParameterBlendsTwoAssetsAndSkipsANullSide()
        {
            var start = ScriptableObject.CreateInstance<GradientCoefficients>();
            var target = ScriptableObject.CreateInstance<GradientCoefficients>();
            target.CoeffRed = new Vector4(1f, 1f, 0f, 1f);
            var defaults = ScriptableObject.CreateInstance<StylisedSkyPrototype>();
            defaults.primaryGradient.value = start;
            var volume = ScriptableObject.CreateInstance<StylisedSkyPrototype>();
            volume.primaryGradient.value = target;
            volume.primaryGradient.overrideState = true;

            Host.Blend(defaults, (volume, 0.5f));
            var state = Host.Blend(defaults, (volume, 0.5f));

            // Each frame blends from the unchanged default asset into one the parameter owns.
            Assert.Equal(new Vector4(0.75f, 0.75f, 0.5f, 0.5f), state.primaryGradient.value.CoeffRed);
            Assert.Equal(new Vector4(0.5f, 0.5f, 1f, 0f), start.CoeffRed);
            volume.primaryGradient.value = null;
            Assert.Same(start, Host.Blend(defaults, (volume, 0.5f)).primaryGradient.value);
            defaults.primaryGradient.value = null;
            volume.primaryGradient.value = target;
            Assert.Same(target, Host.Blend(defaults, (volume, 0.5f)).primaryGradient.value);
        }

        [Fact]
        public void CullDistancesComeFromTheLayerMasksWithTheLargestWinning()
        {
            var culling = Culling(((1 << 1) | (1 << 4), 100f), (1 << 4, 300f), (1 << 4, 200f));

            Assert.Equal(0f, culling.GetShadowCullDistance(0));
            Assert.Equal(100f, culling.GetShadowCullDistance(1));
            Assert.Equal(300f, culling.GetShadowCullDistances()[4]);
        }

        [Fact]
        public void TwoCullingAssetsBlendPerLayerThroughTheVolumeStack()
        {
            SceneManager.SetActiveScene(SceneManager.CreateScene("Culling"));
            var defaults = ScriptableObject.CreateInstance<EnvironmentalLighting2>();
            defaults.shadowCullingParameter.value = Culling((1 << 1, 100f), (1 << 2, 40f));
            var volume = ScriptableObject.CreateInstance<EnvironmentalLighting2>();
            volume.shadowCullingParameter.value = Culling((1 << 2, 200f), (1 << 3, 80f));

            Host.Blend(defaults, (volume, 0.25f));
            Host.Blend(defaults, (volume, 0.25f));

            var light = GameObject.Find("GlobalEnvironmentLight2").GetComponent<Light>();
            Assert.Equal(75f, light.layerShadowCullDistances[1]);
            Assert.Equal(80f, light.layerShadowCullDistances[2]);
            Assert.Equal(20f, light.layerShadowCullDistances[3]);
            Assert.Equal(100f, defaults.shadowCullingParameter.value.GetShadowCullDistance(1));
            defaults.shadowCullingParameter.value = null;
            Host.Blend(defaults, (volume, 0.25f));
            Assert.Equal(200f, light.layerShadowCullDistances[2]);
        }

        [Fact]
        public void WindZonePushesTheBlendedWindToTheShaderGlobals()
        {
            var gust = ScriptableObject.CreateInstance<WindZone>();
            gust.windSpeed.value = 0.7f;
            gust.frequencyWeights.value = new Vector3(3f, 1f, 0f);
            gust.windFrequency.value = 0.05f;
            gust.windStrength.value = 5f;
            gust.windDirection.value = new Vector3(1f, 0f, 0f);
            gust.windStrength.overrideState = true;
            gust.frequencyWeights.overrideState = true;

            Host.Blend(ScriptableObject.CreateInstance<WindZone>(), (gust, 0.5f));

            Assert.Equal(new Vector4(2f, 1f, 0.5f, 0.05f), Shader.GetGlobalVector("WindFrequencyProperties"));
            Assert.Equal(new Vector4(0.7f, 3f, 0f, 0f), Shader.GetGlobalVector("WindProperties"));
            Assert.Equal(new Vector4(1f, 0f, 0f, 0f), Shader.GetGlobalVector("WindDirection"));
        }
    }
}
