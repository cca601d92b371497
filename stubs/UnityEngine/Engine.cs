// A stand-in for the Unity engine, not Unity: lights, cameras, shaders, materials and the engine
// services as the scripts in src/ call them; no rendering takes place, values are kept for the host
// to read back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using YamlDotNet.RepresentationModel;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public bool useColorTemperature { get; set; }
        public float colorTemperature { get; set; } = 6570f;
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
        public float shadowNearPlane { get; set; } = 0.2f;
        public float[] layerShadowCullDistances { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        public CameraType cameraType { get; set; } = CameraType.Game;
        /// <summary>
        /// Vertical, in degrees.
        /// </summary>
        public float fieldOfView { get; set; } = 60f;
        /// <summary>
        /// Fixed at 16:9 in this stub; Unity derives a camera's aspect from its viewport size
        /// unless a script sets it.
        /// </summary>
        public float aspect { get; set; } = 16f / 9f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
    }

    public static class GeometryUtility
    {
        /// <summary>
        /// Left, right, bottom, top, near and far, their normals facing into the frustum.
        /// </summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            var t = camera.transform;
            Vector3 right = t.rotation * new Vector3(1, 0, 0), up = t.rotation * Vector3.up, forward = t.forward;
            float tanV = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), tanH = tanV * camera.aspect;
            return new[]
            {
                new Plane(right + forward * tanH, t.position),
                new Plane(-right + forward * tanH, t.position),
                new Plane(up + forward * tanV, t.position),
                new Plane(-up + forward * tanV, t.position),
                new Plane(forward, t.position + forward * camera.nearClipPlane),
                new Plane(-forward, t.position + forward * camera.farClipPlane)
            };
        }

        /// <summary>
        /// False once the box lies wholly behind one of the planes.
        /// </summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (var plane in planes)
            {
                Vector3 n = plane.normal, e = bounds.extents;
                float reach = Mathf.Abs(n.x) * e.x + Mathf.Abs(n.y) * e.y + Mathf.Abs(n.z) * e.z;
                if (plane.GetDistanceToPoint(bounds.center) + reach < 0)
                    return false;
            }
            return true;
        }
    }

    public class Texture : Object
    {
    }

    public sealed class Texture2D : Texture
    {
        public static Texture2D blackTexture { get; } = new Texture2D(4, 4) { name = "black" };

        /// <summary>
        /// Width and height are ignored in this stub; Unity allocates a texture of that size.
        /// </summary>
        public Texture2D(int width, int height)
        {
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_PropertyIDs = new Dictionary<string, int>();
        static readonly Dictionary<int, object> s_Globals = new Dictionary<int, object>();

        internal Shader(string name)
        {
            this.name = name;
        }

        public static int PropertyToID(string name)
        {
            if (!s_PropertyIDs.TryGetValue(name, out int id))
                s_PropertyIDs[name] = id = s_PropertyIDs.Count + 1;
            return id;
        }

        public static void SetGlobalVector(int nameID, Vector4 value) { s_Globals[nameID] = value; }
        public static void SetGlobalVector(string name, Vector4 value) { SetGlobalVector(PropertyToID(name), value); }
        public static void SetGlobalColor(string name, Color value) { s_Globals[PropertyToID(name)] = value; }
        // Arrays are copied, as the engine copies them into its own buffers.
        public static void SetGlobalFloatArray(string name, float[] values) { s_Globals[PropertyToID(name)] = values.ToArray(); }
        public static void SetGlobalVectorArray(string name, Vector4[] values) { s_Globals[PropertyToID(name)] = values.ToArray(); }
        public static void SetGlobalMatrixArray(string name, Matrix4x4[] values) { s_Globals[PropertyToID(name)] = values.ToArray(); }

        public static Vector4 GetGlobalVector(string name) { return GetGlobal<Vector4>(name); }
        public static Color GetGlobalColor(string name) { return GetGlobal<Color>(name); }
        public static float[] GetGlobalFloatArray(string name) { return GetGlobal<float[]>(name); }
        public static Vector4[] GetGlobalVectorArray(string name) { return GetGlobal<Vector4[]>(name); }
        public static Matrix4x4[] GetGlobalMatrixArray(string name) { return GetGlobal<Matrix4x4[]>(name); }

        static T GetGlobal<T>(string name)
        {
            return s_Globals.TryGetValue(PropertyToID(name), out object value) ? (T)value : default;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, object> m_Properties = new Dictionary<int, object>();

        public Shader shader { get; }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public void SetFloat(int nameID, float value) { m_Properties[nameID] = value; }
        public void SetColor(int nameID, Color value) { m_Properties[nameID] = value; }
        public void SetVector(int nameID, Vector4 value) { m_Properties[nameID] = value; }
        public void SetTexture(int nameID, Texture value) { m_Properties[nameID] = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_Properties[nameID] = value; }

        public float GetFloat(string name) { return Get<float>(name); }
        public Color GetColor(string name) { return Get<Color>(name); }
        public Vector4 GetVector(string name) { return Get<Vector4>(name); }
        public Texture GetTexture(string name) { return Get<Texture>(name); }
        public Matrix4x4 GetMatrix(string name) { return Get<Matrix4x4>(name); }

        T Get<T>(string name)
        {
            return m_Properties.TryGetValue(Shader.PropertyToID(name), out object value) ? (T)value : default;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> m_Properties = new Dictionary<int, object>();

        public void SetVector(int nameID, Vector4 value) { m_Properties[nameID] = value; }
        public void SetMatrix(int nameID, Matrix4x4 value) { m_Properties[nameID] = value; }

        /// <summary>
        /// A name that was never set throws KeyNotFoundException in this stub, unlike Unity, which
        /// gives a zero vector.
        /// </summary>
        public Vector4 GetVector(string name) { return (Vector4)m_Properties[Shader.PropertyToID(name)]; }
        public Matrix4x4 GetMatrix(string name) { return (Matrix4x4)m_Properties[Shader.PropertyToID(name)]; }
    }

    public static class Resources
    {
        /// <summary>
        /// Reads path.asset, a Unity text asset, from the Resources folder beside the program,
        /// filling the fields it names. Object references are resolved through the guid in the
        /// .meta file beside the asset they name; only shaders are read that way. Null when there
        /// is no such asset.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".asset");
            if (!File.Exists(file))
                return null;
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            var body = (YamlMappingNode)ReadYaml(file).Children.Single().Value;
            Fill(asset, body);
            return asset;
        }

        static YamlMappingNode ReadYaml(string file)
        {
            var yaml = new YamlStream();
            using (var reader = File.OpenText(file))
                yaml.Load(reader);
            return (YamlMappingNode)yaml.Documents[0].RootNode;
        }

        static void Fill(object target, YamlMappingNode node)
        {
            foreach (var entry in node.Children)
            {
                var field = target.GetType().GetField(entry.Key.ToString());
                // Only entries whose value is a mapping are filled, so plain scalar fields in the
                // asset keep their defaults; Unity deserializes every serialized field.
                if (field == null || !(entry.Value is YamlMappingNode value))
                    continue;
                if (field.FieldType == typeof(Shader))
                {
                    field.SetValue(target, LoadShader(value["guid"].ToString()));
                    continue;
                }
                var inner = Activator.CreateInstance(field.FieldType);
                Fill(inner, value);
                field.SetValue(target, inner);
            }
        }

        static Shader LoadShader(string guid)
        {
            foreach (var meta in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.meta", SearchOption.AllDirectories))
            {
                if (ReadYaml(meta)["guid"].ToString() != guid)
                    continue;
                var source = File.ReadAllText(meta.Substring(0, meta.Length - ".meta".Length));
                return new Shader(Regex.Match(source, "Shader\\s+\"([^\"]+)\"").Groups[1].Value);
            }
            return null;
        }
    }

    /// <summary>
    /// isPlaying has a setter in this stub; Unity's is read-only and reflects whether the player is
    /// running.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// Set by the host.
        /// </summary>
        public static bool isPlaying { get; set; }
    }

    public static class GUIUtility
    {
        /// <summary>
        /// A plain static string in this stub; Unity's reads and writes the system clipboard.
        /// </summary>
        public static string systemCopyBuffer { get; set; }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public sealed class SerializeField : Attribute { }
    public sealed class HideInInspector : Attribute { }
    public sealed class ExecuteAlways : Attribute { }

    /// <summary>
    /// Here and in the attributes below, constructor arguments are discarded; Unity's attributes
    /// keep them (tooltip, order, min, max, showAlpha, hdr) for the editor to read.
    /// </summary>
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { }
    }

    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min) { }
    }

    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public sealed class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool showAlpha, bool hdr) { }
    }
}
