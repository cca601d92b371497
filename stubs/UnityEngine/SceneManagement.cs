// A stand-in for Unity's scene manager, not Unity: scenes the host can make and switch between.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly int m_Handle;

        internal Scene(int handle)
        {
            m_Handle = handle;
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return !(lhs == rhs); }
        public override bool Equals(object other) { return other is Scene scene && this == scene; }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        static int s_LastHandle;
        static Scene s_ActiveScene = CreateScene("Untitled");

        public static Scene GetActiveScene()
        {
            return s_ActiveScene;
        }

        public static Scene CreateScene(string sceneName)
        {
            return new Scene(++s_LastHandle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            s_ActiveScene = scene;
            return true;
        }
    }
}
