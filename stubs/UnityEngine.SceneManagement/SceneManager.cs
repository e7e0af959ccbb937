// Stand-in for Unity's scene manager: the load happens at the end of the frame, with the builder
// that the host registered for that scene (Engine.RegisterScene).
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.pendingScene = sceneBuildIndex;
    }
}
