using UnityEngine;

namespace Brivatia.HDRP
{
    /// <summary>
    /// Settings object for EnvironmentalLighting: its light's values are copied into the volume
    /// that names the GameObject carrying it.
    /// </summary>
    public class EnvironmentalLightingAsset : MonoBehaviour
    {
        public Light referenceLight;
    }
}
