/*
 * Tests how ShapeVolume components register with a ShapeVolumeManager and, on each camera render,
 * are culled, ordered and written into global shader arrays. Each test adds volumes through Add,
 * which configures a volume before sending Start. It then calls Render to raise
 * BeginCameraRendering and reads the manager's static lists and the _GLOBAL_SV_ arrays. The
 * constructor creates the manager in play mode and Dispose tears it down, so every test starts
 * with one manager and no volumes. A derived FogVolume is checked against the FogManager's own
 * _FOG_ arrays, and the last test exercises the Bounding helper on its own.
 */
using System;
using Brivatia.Example;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace Brivatia.Tests
{
    public class ShapeVolumeTests : IDisposable
    {
        readonly GameObject m_ManagerObj = new GameObject("Manager");
        readonly Camera m_Camera = new GameObject("Camera").AddComponent<Camera>();

        public ShapeVolumeTests()
        {
            // Play mode is set before the manager is added. In play mode the game cameras, not the
            // scene view camera, decide which volumes are visible.
            Application.isPlaying = true;
            m_ManagerObj.AddComponent<ShapeVolumeManager>();
        }

        public void Dispose()
        {
            // As with a new scene, the volumes go and the manager leaves the static events, so the
            // next test's manager is the only one and starts without volumes.
            foreach (var volume in ShapeVolumeManager.registeredVolumes.ToArray())
                UnityEngine.Object.DestroyImmediate(volume.gameObject);
            UnityEngine.Object.DestroyImmediate(m_ManagerObj);
            Application.isPlaying = false;
        }

        static ShapeVolume Add(Vector3 position, Action<ShapeVolume> setup = null)
        {
            return Add<ShapeVolume>(position, setup);
        }

        /// <summary>
        /// The setup callback runs before Start is sent, so each volume registers with its shape,
        /// sorting order and other fields already set.
        /// </summary>
        static T Add<T>(Vector3 position, Action<T> setup = null) where T : ShapeVolume
        {
            var volumeObj = new GameObject("Volume");
            volumeObj.transform.position = position;
            var volume = volumeObj.AddComponent<T>();
            setup?.Invoke(volume);
            volumeObj.SendMessage("Start");
            return volume;
        }

        void Render(Camera camera = null)
        {
            // A default ScriptableRenderContext is passed, and the camera is the test camera
            // unless another is given.
            RenderPipelineManager.BeginCameraRendering(new ScriptableRenderContext(), camera ?? m_Camera);
        }

        static float[] Types => Shader.GetGlobalFloatArray("_GLOBAL_SV_Types");
        static Vector4[] Data => Shader.GetGlobalVectorArray("_GLOBAL_SV_Data");

        [Fact]
        public void VolumesInViewReachTheShaderArraysInSortingOrder()
        {
            var box = Add(new Vector3(1f, 0f, 10f), v => { v.shape = ShapeVolume.Shape.Box; v.rounded = true; v.boxSize = new Vector3(1f, 2f, 3f); v.value = new Color(0f, 1f, 0f, 0.5f); v.sortingOrder = 1; });
            var subtractive = Add(new Vector3(0f, 0f, 6f), v => { v.subtractive = true; v.hardness = 0.3f; v.sortingOrder = 1; });
            var sphere = Add(new Vector3(0f, 0f, 8f), v => v.radius = 2f);
            var first = Add(new Vector3(0f, 1f, 9f), v => { v.shape = ShapeVolume.Shape.Box; v.sortingOrder = -1; });

            Render();

            // Order follows sortingOrder (-1, 0, 1, 1). Box and subtractive share order 1, and box
            // is expected first even though it is farther away.
            Assert.Equal(new[] { first, sphere, box, subtractive }, ShapeVolumeManager.visibleVolumes);
            // Types per slot: 2 for the plain box, 0 for a sphere, 1 for the rounded box, 0 for
            // the subtractive sphere and 0 for the unused fifth slot.
            Assert.Equal(new[] { 2f, 0f, 1f, 0f, 0f }, Types[..5]);
            Assert.Equal(new Vector4(2f, 0f, 0f, 0.01f), Data[1]);
            Assert.Equal(new Vector4(1f, 2f, 3f, 0.01f), Data[2]);
            // The subtractive volume's hardness of 0.3 appears negated in w, while the other
            // volumes carry 0.01 there.
            Assert.Equal(new Vector4(1f, 0f, 0f, -0.3f), Data[3]);
            Assert.Equal(new Vector4(0f, 1f, 0f, 0.5f), Shader.GetGlobalVectorArray("_GLOBAL_SV_Values")[2]);
            // Slot 2 holds the box at z = 10. Its transform is world-to-local, so the z
            // translation entry [2, 3] is -10.
            Assert.Equal(-10f, Shader.GetGlobalMatrixArray("_GLOBAL_SV_Transforms")[2][2, 3], 4);
            // An unused slot holds (0.001, 0, 0, 0) rather than all zeros.
            Assert.Equal(new Vector4(0.001f, 0f, 0f, 0f), Data[4]);
        }

        [Fact]
        public void OnlyTheTenNearestVolumesInsideTheFrustumAreKept()
        {
            // The first three volumes lie outside the test camera's view: one is behind it, one is
            // far beyond it and one is off to the side.
            Add(new Vector3(0f, 0f, -5f));
            Add(new Vector3(0f, 0f, 2000f));
            Add(new Vector3(100f, 0f, 10f));
            // Twelve volumes at z = 20 down to 9 are in view. Only the ten nearest, z = 9 to 18,
            // are kept, even though their sortingOrder rises toward the nearest.
            for (int i = 0; i < 12; i++)
                Add(new Vector3(0f, 0f, 20f - i), v => v.sortingOrder = i);

            Render();

            Assert.Equal(10, ShapeVolumeManager.visibleVolumes.Count);
            Assert.All(ShapeVolumeManager.visibleVolumes, v => Assert.InRange(v.transform.position.z, 9f, 18f));
        }

        [Fact]
        public void DisabledOrDestroyedVolumesLeaveAndTheirSlotsEmpty()
        {
            var kept = Add(new Vector3(0f, 0f, 5f));
            var disabled = Add(new Vector3(0f, 0f, 6f), v => v.sortingOrder = 1);
            var destroyed = Add(new Vector3(0f, 0f, 7f), v => { v.sortingOrder = 2; v.shape = ShapeVolume.Shape.Box; });
            Render();

            disabled.enabled = false;
            UnityEngine.Object.Destroy(destroyed.gameObject);
            // Destroy only takes effect at EndOfFrame. No render follows, so removing the two
            // volumes must by itself clear the shader slots they held.
            UnityEngine.Object.EndOfFrame();

            Assert.Equal(new[] { kept }, ShapeVolumeManager.registeredVolumes);
            Assert.Equal(new[] { kept }, ShapeVolumeManager.visibleVolumes);
            // Slot 2 held the destroyed box, which had type 2 before, and slot 1 held the disabled
            // sphere.
            Assert.Equal(0f, Types[2]);
            Assert.Equal(new Vector4(0.001f, 0f, 0f, 0f), Data[1]);
            Assert.Equal(Vector4.zero, Shader.GetGlobalVectorArray("_GLOBAL_SV_Values")[1]);
        }

        [Fact]
        public void EditModeFollowsTheSceneViewCameraAndPlayModeTheGameCameras()
        {
            var volume = Add(new Vector3(0f, 0f, 5f));
            var sceneView = new GameObject("Scene View").AddComponent<Camera>();
            sceneView.cameraType = CameraType.SceneView;

            // The test is still in play mode, so the scene view camera is ignored.
            Render(sceneView);
            Assert.Empty(ShapeVolumeManager.visibleVolumes);

            // In edit mode the roles swap: the game camera is ignored and the scene view camera
            // sees the volume.
            Application.isPlaying = false;
            Render();
            Assert.Empty(ShapeVolumeManager.visibleVolumes);
            Render(sceneView);
            Assert.Equal(new[] { volume }, ShapeVolumeManager.visibleVolumes);
        }

        [Fact]
        public void VolumesStayWithTheManagerWhenItIsReEnabledOrASecondOneStarts()
        {
            var kept = Add(new Vector3(0f, 0f, 5f));
            var disabled = Add(new Vector3(0f, 0f, 6f));
            var manager = m_ManagerObj.GetComponent<ShapeVolumeManager>();

            // The volume is disabled while the manager is off, and after the manager is re-enabled
            // that volume must stay out.
            manager.enabled = false;
            disabled.enabled = false;
            manager.enabled = true;
            Render();
            Assert.Equal(new[] { kept }, ShapeVolumeManager.visibleVolumes);

            // A second manager started after the first takes over neither instance nor the volume
            // list.
            new GameObject("Second Manager").AddComponent<ShapeVolumeManager>();
            UnityEngine.Object.EndOfFrame();
            Render();
            Assert.Same(manager, ShapeVolumeManager.instance);
            Assert.Equal(new[] { kept }, ShapeVolumeManager.visibleVolumes);
        }

        [Fact]
        public void ADerivedVolumeReachesOnlyTheManagerItNames()
        {
            var fogManagerObj = new GameObject("Fog Manager");
            fogManagerObj.AddComponent<FogManager>();
            var plain = Add(new Vector3(0f, 0f, 5f));
            var fog = Add<FogVolume>(new Vector3(0f, 0f, 6f), v => { v.shape = ShapeVolume.Shape.Box; v.rounded = true; v.boxSize = new Vector3(1f, 2f, 3f); v.value = new Color(0f, 0f, 1f, 0.5f); });

            Render();
            // The fog manager is removed right after the render, so it does not outlive this test.
            // The assertions read what that render left.
            UnityEngine.Object.DestroyImmediate(fogManagerObj);

            Assert.Equal(new ShapeVolume[] { fog }, FogManager.visibleFogVolumes);
            Assert.Equal(1f, Shader.GetGlobalFloatArray("_FOG_Types")[0]);
            Assert.Equal(new Vector4(1f, 2f, 3f, 0.01f), Shader.GetGlobalVectorArray("_FOG_Data")[0]);
            Assert.Equal(new Vector4(0f, 0f, 1f, 0.5f), Shader.GetGlobalVectorArray("_FOG_Values")[0]);
            Assert.Equal(-6f, Shader.GetGlobalMatrixArray("_FOG_Transforms")[0][2, 3], 4);
            Assert.Equal(new[] { plain }, ShapeVolumeManager.visibleVolumes);
            // The plain volume fills slot 0 of the global arrays and slot 1 stays empty, so the
            // fog volume went only to the _FOG_ arrays.
            Assert.Equal(new Vector4(0.001f, 0f, 0f, 0f), Data[1]);
        }

        [Fact]
        public void BoundingHoldsARotatedScaledBox()
        {
            // Box extents (0.5, 1, 2) scaled by 2 on X become (1, 1, 2). A 90 degree turn about Y
            // swaps X and Z, giving (2, 1, 1) around the translation (1, 2, 3).
            var localToWorld = Matrix4x4.TRS(new Vector3(1f, 2f, 3f), Quaternion.Euler(0f, 90f, 0f), new Vector3(2f, 1f, 1f));

            var bounds = Bounding.LocalToWorldBounds(localToWorld, new Bounds(Vector3.zero, new Vector3(1f, 2f, 4f)));

            Assert.Equal(new[] { 1f, 2f, 3f }, new[] { bounds.center.x, bounds.center.y, bounds.center.z });
            Assert.Equal(2f, bounds.extents.x, 4);
            Assert.Equal(1f, bounds.extents.y, 4);
            Assert.Equal(1f, bounds.extents.z, 4);
        }
    }
}
