using System;

using UnityEngine;
using UnityEngine.Rendering;

namespace Brivatia.HDRP
{
    [Serializable]
    [VolumeComponentMenu("Wind Zone")]
    public class WindZone : VolumeComponent
    {
		/// <summary>
		/// Field order matters: Override reads state.parameters by index, so index 1 is
		/// frequencyWeights and index 3 is windStrength.
		/// </summary>
		public FloatParameter windSpeed = new FloatParameter(0.2f);
		public Vector3Parameter frequencyWeights = new Vector3Parameter(new Vector3(1.0f, 1.0f, 1.0f));
		public FloatParameter windFrequency = new FloatParameter(0.02f);
		public FloatParameter windStrength = new FloatParameter(1.0f);
		public Vector3Parameter windDirection = new Vector3Parameter(new Vector3(0.0f, 0.0f, 1.0f));

		private int windFrequencyPropertiesID = Shader.PropertyToID("WindFrequencyProperties");
		private int windPropertiesID = Shader.PropertyToID("WindProperties");
		private int windDirectionID = Shader.PropertyToID("WindDirection");

		/// <summary>
		/// Besides the normal blend, this pushes the wind values to global shader properties each
		/// time a volume is applied. Only strength and frequency weights are interpolated here, from
		/// the state as it was before the normal blend; the other values use this component's
		/// settings.
		/// </summary>
		public override void Override(VolumeComponent state, float interpFactor, bool ignoreOverrideState = false)
		{
			float stateStrength = state.parameters[3].GetValue<float>();
			Vector3 stateFrequencyWeights = state.parameters[1].GetValue<Vector3>();

			base.Override(state, interpFactor, ignoreOverrideState);

			float blendedStrength = Mathf.Lerp(stateStrength, windStrength.value, interpFactor);

			Vector3 blendedFrequencyWeights = Vector3.Lerp(stateFrequencyWeights, frequencyWeights.value, interpFactor);
			// The three weights go in xyz and the frequency in w.
			Shader.SetGlobalVector(windFrequencyPropertiesID, new Vector4(blendedFrequencyWeights.x, blendedFrequencyWeights.y, blendedFrequencyWeights.z, windFrequency.value));

			// x holds the speed and y the blended strength; z and w are zero.
			Shader.SetGlobalVector(windPropertiesID, new Vector4(windSpeed.value, blendedStrength));

			Shader.SetGlobalVector(windDirectionID, new Vector4(windDirection.value.x, windDirection.value.y, windDirection.value.z));
		}
	}
}
