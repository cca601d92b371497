/*
 * Keeps static lists of registered and visible ShapeVolumes. Before a scene-view camera (edit
 * mode) or game camera (play mode) renders, it tests each registered volume's bounds against the
 * frustum. Whenever the visible set changes, UpdateShapeVolumes keeps at most maxVolumes, orders
 * them, and copies their type, data, colour and world-to-local matrix into four fixed-length
 * global shader arrays. Volumes reach the manager through the three static event classes below,
 * which it subscribes to while enabled and filters by its exact runtime type. Subclasses can
 * override array names, lists and the instance property to run a separate set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Brivatia
{
    /// <summary>
    /// Singleton that handles the visibility logic.
    /// Sets the shader data based on the ShapeVolumes and their properties. 
    /// </summary>
    [ExecuteAlways]
    [DefaultExecutionOrder(100)]
    public class ShapeVolumeManager : MonoBehaviour
    {
        /// <summary>
        /// Every array is allocated and uploaded at this length, and slots past the visible count
        /// get an empty entry.
        /// </summary>
        public const int maxVolumes = 10;
        public static ShapeVolumeManager instance;
        [HideInInspector]
        public float[] shapeVolumeTypeArray = new float[maxVolumes];
        [HideInInspector]
        public Vector4[] shapeVolumeDataArray = new Vector4[maxVolumes];
        [HideInInspector]
        public Vector4[] shapeVolumeValueArray = new Vector4[maxVolumes];
        [HideInInspector]
        public Matrix4x4[] shapeVolumeTransformArray = new Matrix4x4[maxVolumes];
        /// <summary>
        /// Holds the last camera that passed the type check in VolumeVisibilityCheck, and the
        /// distance sort depends on it.
        /// </summary>
        private Camera currentCamera;
        private Plane[] cameraPlanes;

        [HideInInspector]
        public static List<ShapeVolume> registeredVolumes = new List<ShapeVolume>();
        [HideInInspector]
        public static List<ShapeVolume> visibleVolumes = new List<ShapeVolume>();

        protected virtual string VolumeTypeArrayName => "_GLOBAL_SV_Types";
        protected virtual string VolumeDataArrayName => "_GLOBAL_SV_Data";
        protected virtual string VolumeValueArrayName => "_GLOBAL_SV_Values";
        protected virtual string VolumeTransformArrayName => "_GLOBAL_SV_Transforms";

        protected virtual ShapeVolumeManager SVInstance
        {
            get { return instance; }
            set { instance = value; }
        }
        protected virtual List<ShapeVolume> RegisteredVolumes
        {
            get { return registeredVolumes; }
        }
        protected virtual List<ShapeVolume> VisibleVolumes
        {
            get { return visibleVolumes; }
            set { visibleVolumes = value; }
        }

        protected virtual void OnInstanceReplace(ShapeVolumeManager newInstance)
        {
        }

        private void SingletonInitialization()
        {
            // Only in play mode is a second instance removed, and Destroy(this) removes the
            // component, not its GameObject. In edit mode the latest enabled instance becomes
            // SVInstance.
            if (Application.isPlaying && SVInstance != null && SVInstance != this)
            {
                // Registered and visible lists are static and shared with the surviving instance,
                // so only destroyed or disabled volumes leave the registered list here.
                RegisteredVolumes.RemoveAll(volume => !volume || !volume.isActiveAndEnabled);
                VisibleVolumes.Clear();
                UpdateShapeVolumes();
                SVInstance.OnInstanceReplace(this);
                Destroy(this);
            }
            else
            {
                SVInstance = this;
            }

        }

        protected virtual void OnEnable()
        {
            SingletonInitialization();
            // Drops destroyed or disabled volumes on enable. Volumes that stayed enabled do not
            // register again, so they are kept; the visible list is rebuilt on the next render.
            RegisteredVolumes.RemoveAll(volume => !volume || !volume.isActiveAndEnabled);
            VisibleVolumes.Clear();
            // Because these are unsubscribed in OnDisable, a disabled manager neither checks
            // visibility nor receives volume events.
            RenderPipelineManager.beginCameraRendering += VolumeVisibilityCheck;
            RegisterShapeVolumeEvent.Subscribe(OnShapeVolumeRegister);
            UnregisterShapeVolumeEvent.Subscribe(OnShapeVolumeUnregister);
            UpdateShapeVolumesEvent.Subscribe(OnUpdateShapeVolumes);
        }

        protected virtual void OnDisable()
        {
            RenderPipelineManager.beginCameraRendering -= VolumeVisibilityCheck;
            currentCamera = null;
            RegisterShapeVolumeEvent.Unsubscribe(OnShapeVolumeRegister);
            UnregisterShapeVolumeEvent.Unsubscribe(OnShapeVolumeUnregister);
            UpdateShapeVolumesEvent.Unsubscribe(OnUpdateShapeVolumes);
        }

        public void OnShapeVolumeRegister(ShapeVolume volume, Type shapeVolumeManagerType)
        {
            // This is an exact type match, not an is-check, so a base manager ignores volumes
            // aimed at a subclass and the reverse.
            if (GetType() == shapeVolumeManagerType)
                RegisterVolume(volume);
        }
        public void OnShapeVolumeUnregister(ShapeVolume volume, Type shapeVolumeManagerType)
        {
            if (GetType() == shapeVolumeManagerType)
                UnregisterVolume(volume);
        }
        public void OnUpdateShapeVolumes(Type shapeVolumeManagerType)
        {
            if (GetType() == shapeVolumeManagerType)
                UpdateShapeVolumes();
        }
        public void RegisterVolume(ShapeVolume volume)
        {
            // The Contains check keeps duplicates out, so repeated enable events add a volume
            // once.
            if (!RegisteredVolumes.Contains(volume))
            {
                RegisteredVolumes.Add(volume);
                UpdateShapeVolumes();
            }
        }

        public void UnregisterVolume(ShapeVolume volume)
        {
            if (RegisteredVolumes.Contains(volume))
            {
                RegisteredVolumes.Remove(volume);
                // The volume also leaves the visible list, so it drops out of the uploaded arrays
                // at once rather than at the next render.
                SetVolumeInvisible(volume);
                UpdateShapeVolumes();
            }
        }

        private void VolumeVisibilityCheck(ScriptableRenderContext scriptableRenderContext, Camera camera)
        {
            // In edit mode only SceneView cameras pass, so game and preview cameras leave
            // visibility alone. In play mode only Game cameras pass.
            if ((!Application.isPlaying && camera.cameraType == CameraType.SceneView) || (Application.isPlaying && camera.cameraType == CameraType.Game))
            {
                currentCamera = camera;
                UpdateVisibility();
            }
        }

        private void UpdateVisibility()
        {
            cameraPlanes = GeometryUtility.CalculateFrustumPlanes(currentCamera);
            for (int i = 0; i < RegisteredVolumes.Count; i++)
            {
                ShapeVolume volume = RegisteredVolumes[i];
                // Destroyed volumes are skipped here, and UpdateShapeVolumes purges them from the
                // visible list.
                if (volume)
                {
                    if (GeometryUtility.TestPlanesAABB(cameraPlanes, volume.currentBounds))
                    {
                        // Each change triggers a full rebuild and upload, so a render in which
                        // three volumes enter view uploads three times.
                        SetVolumeVisible(volume);
                    }
                    else
                    {
                        SetVolumeInvisible(volume);
                    }
                }
            }
        }

        private void SetVolumeVisible(ShapeVolume volume)
        {
            if (!VisibleVolumes.Contains(volume))
            {
                VisibleVolumes.Add(volume);
                UpdateShapeVolumes();
            }
        }

        private void SetVolumeInvisible(ShapeVolume volume)
        {
            if (VisibleVolumes.Contains(volume))
            {
                VisibleVolumes.Remove(volume);
                UpdateShapeVolumes();
            }
        }

        public void UpdateShapeVolumes()
        {
            // The loop runs backwards so that RemoveAt does not shift entries not yet visited.
            for (int i = VisibleVolumes.Count - 1; i >= 0; i--)
            {
                if (VisibleVolumes[i] == null)
                    VisibleVolumes.RemoveAt(i);
            }
            // For example, with 12 visible volumes the distance sort keeps the nearest 10. These
            // are then reordered by sortingOrder, so the uploaded order follows sortingOrder, not
            // distance.
            if (VisibleVolumes.Count > maxVolumes)
            {
                VisibleVolumes.Sort(CameraDistanceComparer);
                // GetRange returns a new list, assigned through the setter, so in the base class
                // it replaces the shared static visibleVolumes.
                VisibleVolumes = VisibleVolumes.GetRange(0, maxVolumes);
                VisibleVolumes.Sort(VolumeSortingOrderComparer);
            }
            else
            {
                VisibleVolumes.Sort(VolumeSortingOrderComparer);
            }
            for (int i = 0; i < maxVolumes; i++)
            {
                if (VisibleVolumes.Count > i)
                {
                    shapeVolumeTypeArray[i] = VisibleVolumes[i].type;
                    shapeVolumeDataArray[i] = VisibleVolumes[i].data;
                    shapeVolumeValueArray[i].Set(VisibleVolumes[i].value.r, VisibleVolumes[i].value.g, VisibleVolumes[i].value.b, VisibleVolumes[i].value.a);
                    shapeVolumeTransformArray[i] = VisibleVolumes[i].transformationMatrix;
                }
                else
                {
                    shapeVolumeTypeArray[i] = 0;
                    // An empty slot is type 0 with radius 0.001, hardness 0 and a zero value.
                    shapeVolumeDataArray[i].Set(0.001f, 0, 0, 0);
                    shapeVolumeValueArray[i].Set(0, 0, 0, 0);
                }
            }
            SetShaderData();
        }

        private void SetShaderData()
        {
            Shader.SetGlobalFloatArray(VolumeTypeArrayName, shapeVolumeTypeArray);
            Shader.SetGlobalVectorArray(VolumeDataArrayName, shapeVolumeDataArray);
            Shader.SetGlobalVectorArray(VolumeValueArrayName, shapeVolumeValueArray);
            Shader.SetGlobalMatrixArray(VolumeTransformArrayName, shapeVolumeTransformArray);
        }

        /// <summary>
        /// Sorts by ascending sortingOrder, and at equal order additive volumes come before
        /// subtractive ones. List.Sort is not stable, so volumes equal on both keys have no fixed
        /// order.
        /// </summary>
        private int VolumeSortingOrderComparer(ShapeVolume a, ShapeVolume b)
        {
            if (a == null || b == null)
                return 0;
            if (a.sortingOrder > b.sortingOrder)
                return 1;
            if (a.sortingOrder < b.sortingOrder)
                return -1;
            if (a.subtractive && !b.subtractive)
                return 1;
            if (b.subtractive && !a.subtractive)
                return -1;
            return 0;
        }

        /// <summary>
        /// Sorts by ascending distance, nearest first. With no camera, every pair compares equal.
        /// </summary>
        private int CameraDistanceComparer(ShapeVolume a, ShapeVolume b)
        {
            if (currentCamera == null || a == null || b == null)
                return 0;
            return Vector3.Distance(a.transform.position, currentCamera.transform.position).CompareTo(Vector3.Distance(b.transform.position, currentCamera.transform.position));
        }
    }

    /// <summary>
    /// The event is static, so every subscriber across all managers receives each Fire, and the
    /// type argument lets receivers filter.
    /// </summary>
    public class RegisterShapeVolumeEvent
    {
        static event Action<ShapeVolume, Type> onEventFire;
        public static void Fire(ShapeVolume shapeVolume, Type shapeVolumeManagerType)
        {
            // With no subscriber this does nothing, so a volume enabled while no manager is
            // enabled stays unregistered until it is enabled again.
            if (onEventFire != null)
                onEventFire(shapeVolume, shapeVolumeManagerType);
        }

        public static void Subscribe(Action<ShapeVolume, Type> Method)
        {
            onEventFire += Method;
        }

        public static void Unsubscribe(Action<ShapeVolume, Type> Method)
        {
            onEventFire-= Method;
        }
    }
    public class UnregisterShapeVolumeEvent
    {
        static event Action<ShapeVolume, Type> onEventFire;
        public static void Fire(ShapeVolume shapeVolume, Type shapeVolumeManagerType)
        {
            if (onEventFire != null)
                onEventFire(shapeVolume, shapeVolumeManagerType);
        }

        public static void Subscribe(Action<ShapeVolume, Type> Method)
        {
            onEventFire += Method;
        }

        public static void Unsubscribe(Action<ShapeVolume, Type> Method)
        {
            onEventFire -= Method;
        }
    }
    /// <summary>
    /// Carries only the manager type, and receivers rebuild from their own lists.
    /// </summary>
    public class UpdateShapeVolumesEvent
    {
        static event Action<Type> onEventFire;
        public static void Fire(Type shapeVolumeManagerType)
        {
            if (onEventFire != null)
                onEventFire(shapeVolumeManagerType);
        }

        public static void Subscribe(Action<Type> Method)
        {
            onEventFire += Method;
        }

        public static void Unsubscribe(Action<Type> Method)
        {
            onEventFire -= Method;
        }
    }
}
