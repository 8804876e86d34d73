// Stand-in for the Unity engine, which these machines lack: cameras, sound, rendering, time, input,
// the application and PlayerPrefs, with only the members that the project's files call. Nothing is
// drawn or heard; materials and renderers keep what is set on them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main => FindObjectOfType<Camera>();
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;

        public void Play()
        {
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public class Texture : Object
    {
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        public Color GetColor(string property)
        {
            return colors.TryGetValue(property, out var color) ? color : default;
        }

        public void SetColor(string property, Color color)
        {
            colors[property] = color;
        }

        public Texture GetTexture(string property)
        {
            return textures.TryGetValue(property, out var texture) ? texture : null;
        }

        public void SetTexture(string property, Texture texture)
        {
            textures[property] = texture;
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        bool ownsMaterial;

        /// <summary>
        /// The first read gives this renderer its own copy of the shared material, named as Unity names it.
        /// </summary>
        public Material material
        {
            get
            {
                if (!ownsMaterial && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    ownsMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                ownsMaterial = false;
            }
        }
    }

    public class LineRenderer : Renderer
    {
        public void SetColors(Color start, Color end)
        {
        }

        public void SetWidth(float start, float end)
        {
        }

        public void SetPosition(int index, Vector3 position)
        {
        }
    }

    public class TrailRenderer : Renderer
    {
        public float startWidth, endWidth, time;
    }

    public static class Time
    {
        /// <summary>
        /// Inside FixedUpdate, deltaTime is the fixed step.
        /// </summary>
        public static float time, deltaTime;
    }

    public enum KeyCode
    {
        T
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        internal static bool held, wasHeld;
        internal static List<KeyCode> keys = new List<KeyCode>();

        public static bool GetMouseButtonDown(int button) => button == 0 && held && !wasHeld;
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonUp(int button) => button == 0 && !held && wasHeld;
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    }

    public static class Screen
    {
        public static int width = 1080;
    }

    public static class Application
    {
        public static int targetFrameRate;

        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL " + url);
        }

        /// <summary>
        /// Reloads the scene at the end of the frame; static fields and PlayerPrefs live on.
        /// </summary>
        public static void LoadLevel(int index)
        {
            Host.reload = true;
        }
    }

    /// <summary>
    /// Kept in memory for the life of the process.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

        public static int GetInt(string key)
        {
            return ints.TryGetValue(key, out var value) ? value : 0;
        }

        public static void SetInt(string key, int value)
        {
            ints[key] = value;
        }

        public static void DeleteAll()
        {
            ints.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    public static class LayerMask
    {
        internal static string[] names = new string[0];

        public static int NameToLayer(string layerName)
        {
            return Array.IndexOf(names, layerName);
        }
    }
}
