// Stand-in for the Unity engine, which these machines lack: the UI and event-system types, with only
// the members that the project's files call. Nothing is drawn; the components keep what is set.
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text;
        public Color color = Color.white;
    }

    public class Image : Behaviour
    {
        public Color color = Color.white;
    }

    public class Button : Behaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        public GameObject currentSelectedGameObject;

        void Awake()
        {
            current = this;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Holds the namespace that BallController imports; the scene is reloaded through Application.LoadLevel.
    /// </summary>
    internal static class SceneManager
    {
    }
}
