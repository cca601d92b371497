using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Brivatia.HDRP
{
    [Serializable]
    public sealed class CosineGradientParameter : VolumeParameter<GradientCoefficients>
    {
        public CosineGradientParameter(GradientCoefficients value, bool overrideState = false)
            : base(value, overrideState) { }

        /// <summary>
        /// The blend is written into the coefficients of from. If either side is null, nothing is
        /// blended.
        /// </summary>
        public sealed override void Interp(GradientCoefficients from, GradientCoefficients to, float t)
        {
            if (to == null || from == null)
            {
                return;
            }
            else
            {
                // Each channel's four coefficients are lerped component-wise. For example, t = 0.5
                // gives the midpoint of each channel.
                from.CoeffRed = Vector4.Lerp(from.CoeffRed, to.CoeffRed, t);
                from.CoeffGreen = Vector4.Lerp(from.CoeffGreen, to.CoeffGreen, t);
                from.CoeffBlue = Vector4.Lerp(from.CoeffBlue, to.CoeffBlue, t);
            }
        }
    }

    [Serializable]
    public sealed class LayerShadowCullingParameter : VolumeParameter<LayerShadowCullingComponent>
    {
        public LayerShadowCullingParameter(LayerShadowCullingComponent value, bool overrideState = false)
            : base(value, overrideState) { }

        /// <summary>
        /// Blending is delegated to the held value, which builds its culling array from both ends.
        /// If either end is null, no blend happens.
        /// </summary>
        public sealed override void Interp(LayerShadowCullingComponent from, LayerShadowCullingComponent to, float t)
        {
            if (to == null || from == null)
            {
                return;
            }
            else
            {
                m_Value.GenerateShadowCullingArray(from, to, t);
            }
        }
    }

    [Serializable]
    public sealed class GameObjectParameter : VolumeParameter<GameObject>
    {
        public GameObjectParameter(GameObject value, bool overrideState = false)
            : base(value, overrideState) { }
    }

    /// <summary>
    /// One above the HDRP shadow resolution level: High is 3, for level 2.
    /// </summary>
    public enum ShadowResolutionEnum
    {
        Low = 1,
        Medium = 2,
        High = 3,
        Ultra = 4
    }

    [Serializable]
    public sealed class ShadowResolutionParameter : VolumeParameter<ShadowResolutionEnum>
    {
        public ShadowResolutionParameter(ShadowResolutionEnum value, bool overrideState = false)
            : base(value, overrideState) { }
    }

    /// <summary>
    /// One above the HDRP contact shadow level: Medium is 2, for level 1.
    /// </summary>
    public enum ContactShadowEnum
    {
        Low = 1,
        Medium = 2,
        High = 3
    }

    [Serializable]
    public sealed class ContactShadowParameter : VolumeParameter<ContactShadowEnum>
    {
        public ContactShadowParameter(ContactShadowEnum value, bool overrideState = false)
            : base(value, overrideState) { }
    }
}
