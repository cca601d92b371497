using UnityEngine;

namespace Brivatia.HDRP
{
    /// <summary>
    /// Settings object for EnvironmentalLighting2: its light's values are copied into the volume
    /// that names the GameObject carrying it.
    /// </summary>
    public class EnvironmentalLighting2Asset : MonoBehaviour
    {
        public Light referenceLight;
    }
}
