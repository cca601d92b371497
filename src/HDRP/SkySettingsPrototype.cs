/*
 * Defines a volume-driven stylised sky for HDRP: a settings component holding each tunable value
 * as a blendable volume parameter, and a renderer that turns those values into shader inputs and
 * draws the sky in one full-screen pass. The settings type names its renderer through
 * GetSkyRendererType, and the pipeline then drives that renderer through Build, RenderSky and
 * Cleanup. Build must run before RenderSky, because RenderSky writes into the material Build
 * creates. Cleanup destroys that material. Each RenderSky call reads the current settings again,
 * so blended volume values reach the shader on the next draw.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace Brivatia.HDRP
{
	/// <summary>
	/// The attribute registers this sky under the ID in the constant below, which the pipeline uses
	/// to tell sky types apart, so it must differ from every other sky type's ID; the menu path is
	/// where the component appears when adding a volume override.
	/// </summary>
	[VolumeComponentMenu("Sky/Stylised Sky Prototype"), SkyUniqueID(STYLISED_SKY_PROTO_UID)]
	public class StylisedSkyPrototype : SkySettings
	{
		private const int STYLISED_SKY_PROTO_UID = 500;

        /// <summary>
        /// When true and the frame has a sun light, the sun direction comes from that light; when
        /// false, or with no sun light, the two manual angles below are used instead.
        /// </summary>
        public BoolParameter automaticSunAngle = new BoolParameter(true);
        /// <summary>
        /// Degrees around the vertical axis; the renderer divides by 360, so 90 becomes a quarter
        /// turn, 0.25.
        /// </summary>
        public ClampedFloatParameter manualSunRotate = new ClampedFloatParameter(90, 0, 360);
        /// <summary>
        /// Divided by 180 and used directly as the upward part of the direction toward the sun, so
        /// 30 gives a height of about 0.167 and 180 points straight up; negative values place the
        /// sun below the horizon.
        /// </summary>
        public ClampedFloatParameter manualSunElevate = new ClampedFloatParameter(30, -90, 180);

        /// <summary>
        /// The renderer divides this by 255, so the 1 to 50 range reaches the shader as about
        /// 0.0039 to 0.196.
        /// </summary>
        [Tooltip("FILL ME IN")]
        public ClampedFloatParameter dither1 = new ClampedFloatParameter(1, 1, 50);
        public ColorParameter horizonColour = new ColorParameter(Color.red, true, false, true);
        public ClampedFloatParameter horizonOffset = new ClampedFloatParameter(0.25f, 0, 1);

        public ColorParameter sunColour = new ColorParameter(Color.white, true, false, true);
        public ClampedFloatParameter sunDiscScale = new ClampedFloatParameter(0.4f, 0, 1);
        public ColorParameter falloffColour = new ColorParameter(Color.white, true, false, true);
        public ClampedFloatParameter falloffSize = new ClampedFloatParameter(1, 0, 1);

        public ClampedFloatParameter falloffPosterizeOffset = new ClampedFloatParameter(1f, 0, 10);
        /// <summary>
        /// The minimum of 1 keeps the reciprocal sent beside this value finite; gradientSteps and
        /// cloudPosterizeSteps have the same minimum for the same reason.
        /// </summary>
        public ClampedIntParameter falloffPosterizeSteps = new ClampedIntParameter(1, 1, 10);

        /// <summary>
        /// Null by default; while unset, the renderer sends a zero matrix and GetHashCode leaves
        /// this parameter out.
        /// </summary>
        public CosineGradientParameter primaryGradient = new CosineGradientParameter(null);
        public ClampedIntParameter gradientSteps = new ClampedIntParameter(2, 1, 10);
        /// <summary>
        /// Unset textures here and below are replaced by the engine's black texture when rendering,
        /// so the shader always has one bound.
        /// </summary>
        public TextureParameter gradientColour = new TextureParameter(null);
        public TextureParameter gradientDistortion = new TextureParameter(null);
        public ClampedFloatParameter gradientDistortionAmount = new ClampedFloatParameter(0, 0, 0.1f);
        public Vector4Parameter gradientDistortionUVs = new Vector4Parameter(new Vector4(1, 1, 0.0f, 0.0f));

        public BoolParameter groundColourEnabled = new BoolParameter(true);
        public ColorParameter groundColour = new ColorParameter(Color.black, true, false, true);

        public TextureParameter cloudMaskTex = new TextureParameter(null);
        public ColorParameter cloud1Colour = new ColorParameter(Color.white, true, false, true);
        public ClampedFloatParameter cloud1Intensity = new ClampedFloatParameter(1, 0, 1);
        public ColorParameter cloud2Colour = new ColorParameter(Color.white, true, false, true);
        public ClampedFloatParameter cloud2Intensity = new ClampedFloatParameter(1, 0, 1);
        public Vector4Parameter cloud1UVs = new Vector4Parameter(new Vector4(1, 1, 0.0f, 0.0f));
        public Vector4Parameter cloud2UVs = new Vector4Parameter(new Vector4(1, 1, 0.0f, 0.0f));
        public ClampedFloatParameter cloudColourTint = new ClampedFloatParameter(1, 0, 1);
        public ClampedIntParameter cloudPosterizeSteps = new ClampedIntParameter(1, 1, 10);

        public TextureParameter texScatter = new TextureParameter(null);

        /// <summary>
        /// Combines the base hash with each parameter's hash by repeated multiply-by-23-and-add,
        /// wrapping on overflow in C#'s default unchecked arithmetic. Order matters, so the same
        /// values in another order give another result. A new parameter needs its own line here, or
        /// edits to it leave this hash unchanged.
        /// </summary>
        public override int GetHashCode()
        {
	        int hash = base.GetHashCode();
	        hash = hash * 23 + automaticSunAngle.GetHashCode();
	        hash = hash * 23 + manualSunRotate.GetHashCode();
	        hash = hash * 23 + manualSunElevate.GetHashCode();
	        hash = hash * 23 + dither1.GetHashCode();
	        hash = hash * 23 + horizonColour.GetHashCode();
	        hash = hash * 23 + horizonOffset.GetHashCode();
	        hash = hash * 23 + sunColour.GetHashCode();
	        hash = hash * 23 + sunDiscScale.GetHashCode();
	        hash = hash * 23 + falloffColour.GetHashCode();
	        hash = hash * 23 + falloffSize.GetHashCode();
	        hash = hash * 23 + falloffPosterizeOffset.GetHashCode();
	        hash = hash * 23 + falloffPosterizeSteps.GetHashCode();
			// The gradient and texture parameters are mixed in only when they hold a value, so an
			// unset one leaves the running hash as it was instead of adding a step.
			if (primaryGradient.value != null) hash = hash * 23 + primaryGradient.GetHashCode();
	        hash = hash * 23 + gradientSteps.GetHashCode();
	        if (gradientColour.value != null) hash = hash * 23 + gradientColour.GetHashCode();
	        if (gradientDistortion.value != null) hash = hash * 23 + gradientDistortion.GetHashCode();
	        hash = hash * 23 + gradientDistortionAmount.GetHashCode();
	        hash = hash * 23 + gradientDistortionUVs.GetHashCode();
			hash = hash * 23 + groundColourEnabled.GetHashCode();
			hash = hash * 23 + groundColour.GetHashCode();
	        if (cloudMaskTex.value != null) hash = hash * 23 + cloudMaskTex.GetHashCode();
	        hash = hash * 23 + cloud1Colour.GetHashCode();
	        hash = hash * 23 + cloud1Intensity.GetHashCode();
	        hash = hash * 23 + cloud2Colour.GetHashCode();
	        hash = hash * 23 + cloud2Intensity.GetHashCode();
	        hash = hash * 23 + cloud1UVs.GetHashCode();
	        hash = hash * 23 + cloud2UVs.GetHashCode();
	        hash = hash * 23 + cloudColourTint.GetHashCode();
	        hash = hash * 23 + cloudPosterizeSteps.GetHashCode();
	        if (texScatter.value != null) hash = hash * 23 + texScatter.GetHashCode();
	        return hash;
        }

        /// <summary>
        /// Tells the pipeline which renderer to create for these settings.
        /// </summary>
        public override Type GetSkyRendererType() { return typeof(StylisedSkyPrototypeRenderer); }
    }

	/// <summary>
	/// Holds one material per renderer instance, created in Build, released in Cleanup and written
	/// on every RenderSky call.
	/// </summary>
	class StylisedSkyPrototypeRenderer : SkyRenderer
	{
		Material m_StylisedSkyMaterial;
		/// <summary>
		/// Reused across draws; RenderSky sets both of its values before each draw, so nothing from
		/// an earlier frame carries over.
		/// </summary>
		MaterialPropertyBlock m_PropertyBlock = new MaterialPropertyBlock();

		public override void Build()
		{
			// The shader comes from the pipeline resources singleton; RenderSky needs this
			// material, so Build must have run first.
			m_StylisedSkyMaterial = CoreUtils.CreateEngineMaterial(BrivatiaPipelineResources.Instance.shaders.StylisedSkyPrototypePS);
		}

		public override void Cleanup()
		{
			// Releases the material made in Build; rendering again needs Build to run again.
			CoreUtils.Destroy(m_StylisedSkyMaterial);
		}

		/// <summary>
		/// Turns two numbers into a direction: phi = 2πv is the angle around the vertical axis and
		/// u is the downward component. Example: u = 0.1667, v = 0.25 gives phi = π/2, sinTheta ≈
		/// 0.986 and the vector (0, -0.1667, 0.986), of unit length whenever u lies in -1 to 1,
		/// since sinTheta² + u² = 1.
		/// </summary>
		Vector3 UniformSampleHemisphere(float u, float v)
		{
			float phi = 2 * Mathf.PI * v;
			float cosTheta = u;
			float sinTheta = Mathf.Sqrt(Mathf.Max(0.0f, 1.0f - u * u));
			return new Vector3(sinTheta * Mathf.Cos(phi), -cosTheta, sinTheta * Mathf.Sin(phi));
		}

		/// <summary>
		/// Pushes every settings value to the material and the two per-view values to the property
		/// block, then draws. The settings are read as StylisedSkyPrototype, the type that names
		/// this renderer.
		/// </summary>
		public override void RenderSky(BuiltinSkyParameters builtinParams, bool renderForCubemap, bool renderSunDisk)
		{
			StylisedSkyPrototype stylisedSkySettings = (builtinParams.skySettings as StylisedSkyPrototype);
            
            // Skybox settings
            m_StylisedSkyMaterial.SetFloat(_Dither1, stylisedSkySettings.dither1.value * 1.0f/255.0f);
            m_StylisedSkyMaterial.SetColor(_HorizonColour, stylisedSkySettings.horizonColour.value);
            m_StylisedSkyMaterial.SetFloat(_HorizonOffset, stylisedSkySettings.horizonOffset.value);
            m_StylisedSkyMaterial.SetColor(_SunColour, stylisedSkySettings.sunColour.value);
			m_StylisedSkyMaterial.SetFloat(_SunDiscScale, stylisedSkySettings.sunDiscScale.value);
			m_StylisedSkyMaterial.SetColor(_FalloffColour, stylisedSkySettings.falloffColour.value);
			m_StylisedSkyMaterial.SetFloat(_FalloffSize, stylisedSkySettings.falloffSize.value);
			m_StylisedSkyMaterial.SetFloat(_FalloffPosterizeOffset, stylisedSkySettings.falloffPosterizeOffset.value);
			m_StylisedSkyMaterial.SetFloat(_FalloffPosterizeSteps, stylisedSkySettings.falloffPosterizeSteps.value);
			// Steps are clamped to at least 1, so this is finite: 4 steps send 0.25.
			m_StylisedSkyMaterial.SetFloat(_FalloffPosterizeStepsRecp, 1.0f / stylisedSkySettings.falloffPosterizeSteps.value);
			// The gradient's packed coefficients, one column each for a, b, c and d. Without a
			// gradient the zero matrix is sent, which gives black, as the texture fallbacks do.
			m_StylisedSkyMaterial.SetMatrix(_PrimaryGradient, stylisedSkySettings.primaryGradient.value != null ? stylisedSkySettings.primaryGradient.value.Packed4x4 : Matrix4x4.zero);
			m_StylisedSkyMaterial.SetFloat(_GradientSteps, stylisedSkySettings.gradientSteps.value);
			m_StylisedSkyMaterial.SetFloat(_GradientStepsRecp, 1.0f / stylisedSkySettings.gradientSteps.value);
			m_StylisedSkyMaterial.SetTexture(_GradientColour, stylisedSkySettings.gradientColour.value != null ? stylisedSkySettings.gradientColour.value : Texture2D.blackTexture);
			m_StylisedSkyMaterial.SetTexture(_GradientDistortion, stylisedSkySettings.gradientDistortion.value != null ? stylisedSkySettings.gradientDistortion.value : Texture2D.blackTexture);
			m_StylisedSkyMaterial.SetFloat(_GradientDistortionAmount, stylisedSkySettings.gradientDistortionAmount.value);
			m_StylisedSkyMaterial.SetVector(_GradientDistortionUVs, stylisedSkySettings.gradientDistortionUVs.value);
			// The shader receives the bool as the float 1 or 0.
			m_StylisedSkyMaterial.SetFloat(_GroundColourEnabled, stylisedSkySettings.groundColourEnabled.value ? 1 : 0);
			m_StylisedSkyMaterial.SetColor(_GroundColour, stylisedSkySettings.groundColour.value);
			m_StylisedSkyMaterial.SetTexture(_CloudMaskTex, stylisedSkySettings.cloudMaskTex.value != null ? stylisedSkySettings.cloudMaskTex.value : Texture2D.blackTexture);
			m_StylisedSkyMaterial.SetColor(_Cloud1Colour, stylisedSkySettings.cloud1Colour.value);
			m_StylisedSkyMaterial.SetFloat(_Cloud1Intensity, stylisedSkySettings.cloud1Intensity.value);
			m_StylisedSkyMaterial.SetColor(_Cloud2Colour, stylisedSkySettings.cloud2Colour.value);
			m_StylisedSkyMaterial.SetFloat(_Cloud2Intensity, stylisedSkySettings.cloud2Intensity.value);
			m_StylisedSkyMaterial.SetVector(_Cloud1UVs, stylisedSkySettings.cloud1UVs.value);
			m_StylisedSkyMaterial.SetVector(_Cloud2UVs, stylisedSkySettings.cloud2UVs.value);
			m_StylisedSkyMaterial.SetFloat(_CloudColourTint, stylisedSkySettings.cloudColourTint.value);
			m_StylisedSkyMaterial.SetFloat(_CloudPosterizeSteps, stylisedSkySettings.cloudPosterizeSteps.value);
			m_StylisedSkyMaterial.SetFloat( _CloudPosterizeStepsRecp, 1.0f / stylisedSkySettings.cloudPosterizeSteps.value );
			m_StylisedSkyMaterial.SetTexture(_TexScatter, stylisedSkySettings.texScatter.value != null ? stylisedSkySettings.texScatter.value : Texture2D.blackTexture);
		    // The multiplier comes from the base SkyRenderer helper, which takes both the settings
		    // and the debug settings into account.
		    m_StylisedSkyMaterial.SetFloat(_SkyIntensity, GetSkyIntensity(stylisedSkySettings, builtinParams.debugSettings));

			// Per-view values go in the property block instead of on the material; this matrix
			// maps a pixel coordinate to a world-space view direction.
			m_PropertyBlock.SetMatrix(_PixelCoordToViewDirWS, builtinParams.pixelCoordToViewDirMatrix);
			if (stylisedSkySettings.automaticSunAngle.value && builtinParams.sunLight != null)
			{
				// A light shines along its forward axis, so the negated forward vector points from
				// the scene toward the sun.
				Vector3 v = -(builtinParams.sunLight.transform.forward);
				m_PropertyBlock.SetVector(_SunlightDirection, v);
			}
			else
			{
				// Used when automatic mode is off or there is no sun light. With the defaults, 30
				// and 90 become u = 0.1667 and v = 0.25, giving (0, 0.1667, -0.986) after
				// negation; Normalize keeps the length at 1 for inputs in the clamped ranges.
				Vector3 v = Vector3.Normalize(-UniformSampleHemisphere(stylisedSkySettings.manualSunElevate.value / 180, stylisedSkySettings.manualSunRotate.value / 360));
				m_PropertyBlock.SetVector(_SunlightDirection, v);
			}

			// Pass 0 is used when rendering into the sky cubemap and pass 1 for the camera view.
			CoreUtils.DrawFullScreen(builtinParams.commandBuffer, m_StylisedSkyMaterial, m_PropertyBlock, renderForCubemap ? 0 : 1);
		}

		/// <summary>
		/// Shader property names are resolved to integer IDs once per type, so each set call above
		/// skips a string lookup.
		/// </summary>
		static readonly int _SkyIntensity = Shader.PropertyToID("_SkyIntensity");
		static readonly int _PixelCoordToViewDirWS = Shader.PropertyToID("_PixelCoordToViewDirWS");
		static readonly int _SunlightDirection = Shader.PropertyToID("_SunlightDirection");

		static readonly int _Dither1 = Shader.PropertyToID("_Dither1");
		static readonly int _HorizonColour = Shader.PropertyToID("_HorizonColour");
		static readonly int _HorizonFallOff = Shader.PropertyToID("_HorizonFallOff");
		static readonly int _HorizonOffset = Shader.PropertyToID("_HorizonOffset");
		static readonly int _SunColour = Shader.PropertyToID("_SunColour");
		static readonly int _SunDiscScale = Shader.PropertyToID("_SunDiscScale");
		static readonly int _FalloffColour = Shader.PropertyToID("_FalloffColour");
		static readonly int _FalloffSize = Shader.PropertyToID("_FalloffSize");
		static readonly int _FalloffPosterizeOffset = Shader.PropertyToID("_FalloffPosterizeOffset");
		static readonly int _FalloffPosterizeSteps = Shader.PropertyToID("_FalloffPosterizeSteps");
		static readonly int _FalloffPosterizeStepsRecp = Shader.PropertyToID("_FalloffPosterizeStepsRecp");
		static readonly int _PrimaryGradient = Shader.PropertyToID("_PrimaryGradient");
		static readonly int _GradientSteps = Shader.PropertyToID("_GradientSteps");
		static readonly int _GradientStepsRecp = Shader.PropertyToID("_GradientStepsRecp");
		static readonly int _GradientColour = Shader.PropertyToID("_GradientColour");
		static readonly int _GradientDistortion = Shader.PropertyToID("_GradientDistortion");
		static readonly int _GradientDistortionAmount = Shader.PropertyToID("_GradientDistortionAmount");
		static readonly int _GradientDistortionUVs = Shader.PropertyToID("_GradientDistortionUVs");
		static readonly int _GroundColourEnabled = Shader.PropertyToID("_GroundColourEnabled");
		static readonly int _GroundColour = Shader.PropertyToID("_GroundColour");
		static readonly int _CloudMaskTex = Shader.PropertyToID("_CloudMaskTex");
		static readonly int _Cloud1Colour = Shader.PropertyToID("_Cloud1Colour");
		static readonly int _Cloud1Intensity = Shader.PropertyToID("_Cloud1Intensity");
		static readonly int _Cloud2Colour = Shader.PropertyToID("_Cloud2Colour");
		static readonly int _Cloud2Intensity = Shader.PropertyToID("_Cloud2Intensity");
		static readonly int _Cloud1UVs = Shader.PropertyToID("_Cloud1UVs");
		static readonly int _Cloud2UVs = Shader.PropertyToID("_Cloud2UVs");
		static readonly int _CloudColourTint = Shader.PropertyToID("_CloudColourTint");
		static readonly int _CloudPosterizeSteps = Shader.PropertyToID("_CloudPosterizeSteps");
		static readonly int _CloudPosterizeStepsRecp = Shader.PropertyToID("_CloudPosterizeStepsRecp");
		static readonly int _TexScatter = Shader.PropertyToID("_TexScatter");
    }
}
