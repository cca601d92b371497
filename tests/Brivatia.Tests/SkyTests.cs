/*
 * Tests the StylisedSkyPrototype sky settings and the renderer that Host.CreateSkyRenderer makes
 * for them. Params wraps the settings, an optional sun light and a fresh command buffer whose
 * recorded draws the tests read back. Each renderer is built before RenderSky is called, and
 * Cleanup releases its material. The checks cover the shader and pass drawn, the values pushed to
 * the material and the property block, the manual sun angle, texture fallbacks, reciprocal step
 * values and how GetHashCode follows parameter values.
 */
using Brivatia.Example;
using Brivatia.HDRP;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

namespace Brivatia.Tests
{
    public class SkyTests
    {
        static BuiltinSkyParameters Params(StylisedSkyPrototype sky, Light sunLight = null)
        {
            // Every call creates a new CommandBuffer, so draws[0] is the first draw made with
            // these parameters.
            return new BuiltinSkyParameters { skySettings = sky, debugSettings = new DebugDisplaySettings(), sunLight = sunLight, commandBuffer = new CommandBuffer() };
        }

        [Fact]
        public void RendererBuildsFromThePipelineShaderAndPushesEveryParameter()
        {
            var sky = ScriptableObject.CreateInstance<StylisedSkyPrototype>();
            sky.multiplier.value = 2.5f;
            // dither1 is set to 51, yet the material is expected to hold 50/255, so the value is
            // not passed through as given.
            sky.dither1.value = 51f;
            sky.horizonColour.value = new Color(0.1f, 0.2f, 0.3f);
            sky.cloud2UVs.value = new Vector4(2f, 3f, 4f, 5f);
            sky.groundColourEnabled.value = false;
            sky.primaryGradient.value = ScriptableObject.CreateInstance<GradientCoefficients>();
            var sun = new GameObject("Sun").AddComponent<Light>();
            sun.transform.forward = new Vector3(0f, -1f, 0f);
            var renderer = Host.CreateSkyRenderer(sky);
            var builtinParams = Params(sky, sun);
            // Only this matrix's translation matters here: its z of 3 should appear at [2, 3] of
            // the property block's matrix.
            builtinParams.pixelCoordToViewDirMatrix = Matrix4x4.TRS(new Vector3(1f, 2f, 3f), Quaternion.identity, Vector3.one);

            renderer.Build();
            // With false as the first flag the draw uses pass 1; the later call with true uses
            // pass 0.
            renderer.RenderSky(builtinParams, false, true);

            var (material, properties, pass) = builtinParams.commandBuffer.draws[0];
            Assert.Equal("Hidden/Brivatia/StylisedSkyPrototype", material.shader.name);
            Assert.Equal(1, pass);
            Assert.Equal(50f / 255f, material.GetFloat("_Dither1"), 5);
            Assert.Equal(new Color(0.1f, 0.2f, 0.3f), material.GetColor("_HorizonColour"));
            // Parameters not set above are checked at the default values the material receives.
            Assert.Equal(0.25f, material.GetFloat("_HorizonOffset"));
            Assert.Equal(Color.white, material.GetColor("_SunColour"));
            Assert.Equal(0.4f, material.GetFloat("_SunDiscScale"));
            Assert.Equal(Color.white, material.GetColor("_FalloffColour"));
            Assert.Equal(1f, material.GetFloat("_FalloffSize"));
            Assert.Equal(1f, material.GetFloat("_FalloffPosterizeOffset"));
            Assert.Equal(1f, material.GetFloat("_FalloffPosterizeSteps"));
            Assert.Equal(2f, material.GetFloat("_GradientSteps"));
            Assert.Equal(sky.primaryGradient.value.Packed4x4, material.GetMatrix("_PrimaryGradient"));
            Assert.Equal(0f, material.GetFloat("_GradientDistortionAmount"));
            Assert.Equal(new Vector4(1f, 1f, 0f, 0f), material.GetVector("_GradientDistortionUVs"));
            Assert.Equal(0f, material.GetFloat("_GroundColourEnabled"));
            Assert.Equal(Color.black, material.GetColor("_GroundColour"));
            Assert.Equal(Color.white, material.GetColor("_Cloud1Colour"));
            Assert.Equal(1f, material.GetFloat("_Cloud1Intensity"));
            Assert.Equal(Color.white, material.GetColor("_Cloud2Colour"));
            Assert.Equal(1f, material.GetFloat("_Cloud2Intensity"));
            Assert.Equal(new Vector4(1f, 1f, 0f, 0f), material.GetVector("_Cloud1UVs"));
            Assert.Equal(new Vector4(2f, 3f, 4f, 5f), material.GetVector("_Cloud2UVs"));
            Assert.Equal(1f, material.GetFloat("_CloudColourTint"));
            Assert.Equal(1f, material.GetFloat("_CloudPosterizeSteps"));
            Assert.Equal(2.5f, material.GetFloat("_SkyIntensity"));
            Assert.Equal(3f, properties.GetMatrix("_PixelCoordToViewDirWS")[2, 3]);
            // The sun points down along (0, -1, 0) and the pushed direction has y = 1, so the
            // shader receives the direction toward the light.
            Assert.Equal(1f, properties.GetVector("_SunlightDirection").y, 5);

            // With the automatic angle off, the manual elevation and rotation decide the direction
            // instead of the sun light.
            sky.automaticSunAngle.value = false;
            sky.manualSunElevate.value = 90f;
            sky.manualSunRotate.value = 0f;
            renderer.RenderSky(builtinParams, true, true);
            var manualSun = builtinParams.commandBuffer.draws[1];
            Assert.Equal(0, manualSun.shaderPass);
            // Elevation 90 gives cos(theta) = 0.5 at a rotation of 0: (sqrt(0.75), 0.5, 0) toward the sun.
            var direction = manualSun.properties.GetVector("_SunlightDirection");
            Assert.Equal(-Mathf.Sqrt(0.75f), direction.x, 5);
            Assert.Equal(0.5f, direction.y, 5);
            Assert.Equal(0f, direction.z, 5);

            // Cleanup destroys the material. The == comparison uses Unity's null check for
            // destroyed objects, which Assert.Null would not apply.
            renderer.Cleanup();
            Assert.True(material == null);
        }

        [Fact]
        public void HashFollowsParametersAndLeavesOutNullReferences()
        {
            var sky = ScriptableObject.CreateInstance<StylisedSkyPrototype>();
            // Two fresh settings objects with default values hash alike, so the hash comes from
            // parameter values, not from object identity.
            int hash = sky.GetHashCode();
            Assert.Equal(hash, ScriptableObject.CreateInstance<StylisedSkyPrototype>().GetHashCode());

            // A null reference is left out whatever its override state.
            sky.gradientColour.overrideState = true;
            Assert.Equal(hash, sky.GetHashCode());

            // A non-null texture does change the hash, and so does a changed float once the
            // texture has been cleared again.
            sky.gradientColour.value = new Texture2D(1, 1);
            Assert.NotEqual(hash, sky.GetHashCode());
            sky.gradientColour.value = null;
            sky.cloud1Intensity.value = 0.5f;
            Assert.NotEqual(hash, sky.GetHashCode());
        }

        [Fact]
        public void UnsetTexturesFallBackToBlackAndStepsSendTheirReciprocals()
        {
            var sky = ScriptableObject.CreateInstance<StylisedSkyPrototype>();
            var scatter = new Texture2D(1, 1);
            sky.texScatter.value = scatter;
            sky.falloffPosterizeSteps.value = 4;
            sky.gradientSteps.value = 5;
            sky.cloudPosterizeSteps.value = 8;
            // Only the scatter texture is assigned; the other three texture parameters stay unset.
            var renderer = Host.CreateSkyRenderer(sky);
            var builtinParams = Params(sky);
            renderer.Build();

            renderer.RenderSky(builtinParams, false, false);

            var material = builtinParams.commandBuffer.draws[0].material;
            Assert.Same(scatter, material.GetTexture("_TexScatter"));
            // Unset textures are bound as Texture2D.blackTexture rather than left unbound.
            Assert.Same(Texture2D.blackTexture, material.GetTexture("_GradientColour"));
            Assert.Same(Texture2D.blackTexture, material.GetTexture("_GradientDistortion"));
            Assert.Same(Texture2D.blackTexture, material.GetTexture("_CloudMaskTex"));
            // Each step count is also sent as its reciprocal: 4 gives 0.25, 5 gives 0.2 and 8
            // gives 0.125.
            Assert.Equal(0.25f, material.GetFloat("_FalloffPosterizeStepsRecp"));
            Assert.Equal(0.2f, material.GetFloat("_GradientStepsRecp"));
            Assert.Equal(0.125f, material.GetFloat("_CloudPosterizeStepsRecp"));
        }
    }
}
