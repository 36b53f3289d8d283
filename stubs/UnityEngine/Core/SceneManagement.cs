// Stand-in for the Unity engine: the UnityEngine.SceneManagement namespace (the code only imports it).
namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
    }
}
