using UnityEngine;

namespace Brivatia
{
    public static class Bounding
    {
        /// <summary>
        /// The world-space axis-aligned bounds that hold all eight corners of the local bounds
        /// under the matrix.
        /// </summary>
        public static Bounds LocalToWorldBounds(Matrix4x4 localToWorld, Bounds localBounds)
        {
            Vector3 e = localBounds.extents;
            // Each world axis reaches as far as the absolute values of its matrix row carry the
            // local extents.
            Vector3 worldExtents = new Vector3(
                Mathf.Abs(localToWorld[0, 0]) * e.x + Mathf.Abs(localToWorld[0, 1]) * e.y + Mathf.Abs(localToWorld[0, 2]) * e.z,
                Mathf.Abs(localToWorld[1, 0]) * e.x + Mathf.Abs(localToWorld[1, 1]) * e.y + Mathf.Abs(localToWorld[1, 2]) * e.z,
                Mathf.Abs(localToWorld[2, 0]) * e.x + Mathf.Abs(localToWorld[2, 1]) * e.y + Mathf.Abs(localToWorld[2, 2]) * e.z);
            return new Bounds(localToWorld.MultiplyPoint(localBounds.center), worldExtents * 2);
        }
    }
}
