/*
 * Describes one sphere or box volume and precomputes what ShapeVolumeManager uploads for it. That
 * is a type code, a data vector of size and signed hardness, the world-to-local matrix, and world
 * bounds for frustum tests. Enabling and disabling register and unregister the volume through
 * static events tagged with SVManagerType. Start and edit-time changes ask that manager to rebuild
 * its arrays.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Representation of a shape in 3D space.
    /// It sets up all required data for a near-perfect collision representation of a volumetric geometric shape.
    /// </summary>
    [ExecuteAlways]
    [DefaultExecutionOrder(150)]
    public class ShapeVolume : MonoBehaviour
    {
        public enum Shape { Sphere, Box };
        public Shape shape;
        public bool rounded;
        public bool subtractive;
        public Vector3 boxSize = new Vector3(1, 1, 1);
        [Min(0.001f)]
        public float radius = 1;
        [Range(0.01f, 0.99f)]
        public float hardness = 0.01f;
        [ColorUsage(true, true)]
        public Color value = Color.white;
        public int sortingOrder;
        [HideInInspector]
        public Vector4 positionType;
        [HideInInspector]
        public int type;
        [HideInInspector]
        public Vector4 data;
        [HideInInspector]
        public Matrix4x4 transformationMatrix;

        [HideInInspector]
        public Bounds currentBounds;

        public bool updateOnRuntime = false;

        /// <summary>
        /// Events carry this type, and only a manager whose exact runtime type matches reacts to
        /// them, so a subclass can direct its volumes to a derived manager.
        /// </summary>
        protected virtual Type SVManagerType => typeof(ShapeVolumeManager);

        void Start()
        {
            UpdateData();
            UpdateShapeVolumes();
        }

        void Update()
        {
            // Runs in edit mode, and in play mode only when updateOnRuntime is set. Data is
            // recomputed each time, but the manager is asked to rebuild only when
            // transform.hasChanged is set.
            if (updateOnRuntime || (!updateOnRuntime && !Application.isPlaying))
            {
                UpdateData();
                if (transform.hasChanged)
                    OnValidate();
            }
        }

        public void OnValidate()
        {
            UpdateShapeVolumes();
        }

        public void OnEnable()
        {
            Register();
        }
        public void OnDisable()
        {
            Unregister();
        }

        public void Register()
        {
            RegisterShapeVolumeEvent.Fire(this, SVManagerType);
        }

        public void Unregister()
        {
            UnregisterShapeVolumeEvent.Fire(this, SVManagerType);
        }

        public void UpdateShapeVolumes()
        {
            UpdateShapeVolumesEvent.Fire(SVManagerType);
        }

        private void UpdateData()
        {
            // Subtractive volumes carry negative hardness in data.w. For example, radius 2,
            // hardness 0.3 and subtractive give data (2, 0, 0, −0.3) and local bounds 4 units per
            // side centred on the origin, before the local-to-world conversion.
            float signedHardness = subtractive ? -hardness : hardness;
            switch (shape)
            {
                case Shape.Sphere:
                    currentBounds.center = Vector3.zero;
                    currentBounds.size = Vector3.one * radius * 2;
                    currentBounds = Bounding.LocalToWorldBounds(transform.localToWorldMatrix, currentBounds);
                    data.Set(radius, 0, 0, signedHardness);
                    type = 0;
                    break;

                case Shape.Box:
                    currentBounds.center = Vector3.zero;
                    currentBounds.size = boxSize;
                    currentBounds = Bounding.LocalToWorldBounds(transform.localToWorldMatrix, currentBounds);
                    data.Set(boxSize.x, boxSize.y, boxSize.z, signedHardness);
                    type = rounded ? 1 : 2;
                    break;

                default:
                    type = 0;
                    break;
            }
            // A world point multiplied by this matrix lands in the shape's own frame, where the
            // sizes in data apply.
            transformationMatrix = transform.worldToLocalMatrix;
        }

        /// <summary>
        /// Copies only the editable settings. Type, data, bounds and matrix are refreshed by the
        /// next UpdateData.
        /// </summary>
        public void CopyFrom(ShapeVolume shapeVolume)
        {
            shape = shapeVolume.shape;
            radius = shapeVolume.radius;
            rounded = shapeVolume.rounded;
            boxSize = shapeVolume.boxSize;
            value = shapeVolume.value;
            hardness = shapeVolume.hardness;
            subtractive = shapeVolume.subtractive;
            sortingOrder = shapeVolume.sortingOrder;
            updateOnRuntime = shapeVolume.updateOnRuntime;
        }
    }
}
