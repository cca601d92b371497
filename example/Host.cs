using System;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

namespace Brivatia.Example
{
    /// <summary>
    /// What HDRP does with the scripts' volume components and skies; the example and the tests
    /// play the engine through it.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// One frame of the volume stack for one component type: the state starts from the default
        /// profile's values, object references included, then each active volume's component
        /// overrides it with its weight, in priority order.
        /// </summary>
        public static T Blend<T>(T defaults, params (T component, float weight)[] volumes) where T : VolumeComponent
        {
            var state = ScriptableObject.CreateInstance<T>();
            for (int i = 0; i < state.parameters.Count; i++)
                state.parameters[i].SetValue(defaults.parameters[i]);
            foreach (var volume in volumes)
                volume.component.Override(state, volume.weight);
            UnityEngine.Object.EndOfFrame();
            return state;
        }

        /// <summary>
        /// The renderer that the sky's settings name, made as HDRP makes it.
        /// </summary>
        public static SkyRenderer CreateSkyRenderer(SkySettings sky)
        {
            return (SkyRenderer)Activator.CreateInstance(sky.GetSkyRendererType());
        }
    }
}
