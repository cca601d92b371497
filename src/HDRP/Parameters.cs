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
        /// Owned by this parameter, so blending never writes into a shared gradient asset.
        /// </summary>
        GradientCoefficients m_Blend;

        /// <summary>
        /// The blend is written into this parameter's own coefficients, which become its value. If
        /// from is null, to is taken as it is; if to is null, nothing is blended.
        /// </summary>
        public sealed override void Interp(GradientCoefficients from, GradientCoefficients to, float t)
        {
            if (to == null || from == null)
            {
                if (from == null)
                    m_Value = to;
                return;
            }
            else
            {
                if (m_Blend == null)
                    m_Blend = ScriptableObject.CreateInstance<GradientCoefficients>();
                // Each channel's four coefficients are lerped component-wise. For example, t = 0.5
                // gives the midpoint of each channel.
                m_Blend.CoeffRed = Vector4.Lerp(from.CoeffRed, to.CoeffRed, t);
                m_Blend.CoeffGreen = Vector4.Lerp(from.CoeffGreen, to.CoeffGreen, t);
                m_Blend.CoeffBlue = Vector4.Lerp(from.CoeffBlue, to.CoeffBlue, t);
                m_Value = m_Blend;
            }
        }
    }

    [Serializable]
    public sealed class LayerShadowCullingParameter : VolumeParameter<LayerShadowCullingComponent>
    {
        public LayerShadowCullingParameter(LayerShadowCullingComponent value, bool overrideState = false)
            : base(value, overrideState) { }

        /// <summary>
        /// Owned by this parameter, so blending never overwrites a shared culling asset.
        /// </summary>
        LayerShadowCullingComponent m_Blend;

        /// <summary>
        /// Blending is delegated to this parameter's own asset, which builds its culling array from
        /// both ends and becomes the value. If from is null, to is taken as it is; if to is null,
        /// no blend happens.
        /// </summary>
        public sealed override void Interp(LayerShadowCullingComponent from, LayerShadowCullingComponent to, float t)
        {
            if (to == null || from == null)
            {
                if (from == null)
                    m_Value = to;
                return;
            }
            else
            {
                if (m_Blend == null)
                    m_Blend = ScriptableObject.CreateInstance<LayerShadowCullingComponent>();
                m_Blend.GenerateShadowCullingArray(from, to, t);
                m_Value = m_Blend;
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
