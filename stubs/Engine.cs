// Stand-in for the Unity engine, which these machines lack: objects, components, messages,
// coroutines and the frame loop, with only the members that the project's files call, and a small
// Host class through which a host program builds scene 0 and runs its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return base.Equals(other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static GameObject Instantiate(GameObject original)
        {
            return Instantiate(original, original.transform.position, original.transform.rotation);
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = Copy(original, map);
            copy.transform.parentTransform = null;
            foreach (var item in map.Values)
            {
                for (var type = item.GetType(); type != typeof(Component) && type != typeof(GameObject); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Only Object fields held directly are remapped to their copies, and
                        // MemberwiseClone leaves arrays and lists shared, so Objects inside them
                        // still point at the originals; Unity copies serialized arrays and remaps
                        // references in them.
                        if (field.GetValue(item) is Object value && map.TryGetValue(value, out var mapped))
                            field.SetValue(item, mapped);
                    }
                }
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Host.Awake(copy);
            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            // The copy keeps the original's name, where Unity appends (Clone).
            var copy = (GameObject)original.MemberwiseClone();
            map[original] = copy;
            copy.components = new List<Component>();
            foreach (var component in original.components)
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                    behaviour.awoken = behaviour.started = false;
                map[component] = clone;
                copy.components.Add(clone);
            }
            copy.transform = (Transform)map[original.transform];
            copy.transform.children = new List<Transform>();
            Host.objects.Add(copy);
            foreach (var child in original.transform.children)
                Copy(child.gameObject, map).transform.parent = copy.transform;
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Component
        {
            foreach (var obj in Host.objects)
            {
                var found = obj.GetComponent<T>();
                if (found != null && obj.activeInHierarchy)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Removes a GameObject or a single component at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
                Host.toDestroy.Add(obj);
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public int layer;
        public bool activeSelf = true;
        public GameObject gameObject => this;

        public GameObject(string name = null)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Host.objects.Add(this);
        }

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable is sent, and a behaviour on an object
        /// that was inactive when its scene or clone was awoken never gets Awake or Start, unlike
        /// Unity, which sends Awake the first time the object becomes active.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var component in components)
            {
                if (component is T found)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Inactive children are searched too, while Unity's overload without includeInactive skips
        /// them.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component
        {
            var found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.children.Count; i++)
                found = transform.children[i].gameObject.GetComponentInChildren<T>();
            return found;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            if (component is Transform && transform != null)
            {
                components[0] = component;
                transform = component as Transform;
                return component;
            }
            components.Add(component);
            if (component is MonoBehaviour behaviour && !Host.building && activeInHierarchy)
                Host.Send(behaviour, "Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            return gameObject.GetComponentInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This stub never reads enabled, so a disabled behaviour still gets Start, Update and
        /// FixedUpdate, unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            Host.coroutines.Add(coroutine);
            Host.Step(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            coroutine.done = true;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int frame;
        internal float wakeAt;
        internal bool done;
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Positions are world positions: a parent does not carry its children along.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;
        internal Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class RectTransform : Transform
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    /// <summary>
    /// What a host program calls: register the builder of scene 0, set the input of the next frame,
    /// run frames, and keep prefabs out of the scene.
    /// </summary>
    public static class Host
    {
        const float FixedStep = 0.02f;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Object> toDestroy = new List<Object>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static bool building, reload;
        static Action buildScene0;
        static int frame;
        static float fixedTime;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Registers the builder of scene 0 and the layer names, and loads scene 0.
        /// </summary>
        public static void Register(Action build, params string[] layers)
        {
            buildScene0 = build;
            LayerMask.names = layers;
            Load();
        }

        /// <summary>
        /// Keeps a built object and its children out of the frame loop and the physics.
        /// </summary>
        public static void Prefab(GameObject prefab)
        {
            objects.Remove(prefab);
            foreach (var child in prefab.transform.children)
                Prefab(child.gameObject);
        }

        /// <summary>
        /// The mouse and keys of the next frame; the mouse stays as it is set.
        /// </summary>
        public static void SetInput(bool mouseHeld, Vector3 mousePosition, params KeyCode[] keys)
        {
            Input.held = mouseHeld;
            Input.mousePosition = mousePosition;
            Input.keys = new List<KeyCode>(keys);
        }

        public static void Frame(float seconds)
        {
            frame++;
            Time.time += seconds;
            for (fixedTime += seconds; fixedTime >= FixedStep; fixedTime -= FixedStep)
            {
                Time.deltaTime = FixedStep;
                StartPending();
                SendAll("FixedUpdate");
                Physics.Step();
            }
            Time.deltaTime = seconds;
            StartPending();
            // No LateUpdate is ever sent, unlike Unity's frame loop.
            SendAll("Update");
            foreach (var coroutine in coroutines.ToArray())
            {
                // Only a destroyed owner ends a coroutine here; Unity also stops an owner's
                // coroutines when its GameObject is deactivated.
                if (coroutine.owner == null)
                    coroutine.done = true;
                if (!coroutine.done && frame >= coroutine.frame && Time.time >= coroutine.wakeAt)
                    Step(coroutine);
            }
            coroutines.RemoveAll(c => c.done);
            Input.wasHeld = Input.held;
            Input.keys.Clear();
            while (toDestroy.Count > 0)
            {
                var next = toDestroy[0];
                toDestroy.RemoveAt(0);
                DestroyNow(next);
            }
            if (reload)
                Load();
        }

        static void Load()
        {
            reload = false;
            foreach (var obj in objects.ToArray())
                DestroyNow(obj);
            toDestroy.Clear();
            coroutines.Clear();
            building = true;
            buildScene0();
            building = false;
            foreach (var obj in objects.ToArray())
                Awake(obj);
        }

        internal static void Awake(GameObject obj)
        {
            foreach (var component in obj.components.ToArray())
            {
                if (component is MonoBehaviour behaviour && !behaviour.awoken && obj.activeInHierarchy)
                    Send(behaviour, "Awake");
            }
            foreach (var child in obj.transform.children.ToArray())
                Awake(child.gameObject);
        }

        static void StartPending()
        {
            for (bool more = true; more; )
            {
                more = false;
                foreach (var behaviour in Live())
                {
                    if (behaviour.awoken && !behaviour.started)
                    {
                        behaviour.started = more = true;
                        Send(behaviour, "Start");
                    }
                }
            }
        }

        static List<MonoBehaviour> Live()
        {
            var live = new List<MonoBehaviour>();
            foreach (var obj in objects)
            {
                if (obj.activeInHierarchy)
                {
                    foreach (var component in obj.components)
                    {
                        if (component is MonoBehaviour behaviour)
                            live.Add(behaviour);
                    }
                }
            }
            return live;
        }

        static void SendAll(string message)
        {
            foreach (var behaviour in Live())
            {
                if (behaviour.started)
                    Send(behaviour, message);
            }
        }

        internal static void SendToObject(GameObject obj, string message, object argument)
        {
            foreach (var component in obj.components.ToArray())
            {
                if (component is MonoBehaviour behaviour)
                    Send(behaviour, message, argument);
            }
        }

        /// <summary>
        /// Calls a message method, private ones too; an exception is printed and the frame goes on.
        /// </summary>
        internal static void Send(MonoBehaviour behaviour, string message, object argument = null)
        {
            if (message == "Awake")
                behaviour.awoken = true;
            var type = behaviour.GetType();
            if (!methods.TryGetValue((type, message), out var method))
                methods[(type, message)] = method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(behaviour, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException ex)
            {
                Console.WriteLine(ex.InnerException);
            }
        }

        internal static void Step(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.routine.MoveNext())
                {
                    coroutine.done = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                coroutine.done = true;
                return;
            }
            coroutine.frame = frame + 1;
            coroutine.wakeAt = coroutine.routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject gameObject)
            {
                foreach (var child in gameObject.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                foreach (var component in gameObject.components.ToArray())
                    DestroyNow(component);
                gameObject.transform.parent = null;
                objects.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour && behaviour.awoken)
                    Send(behaviour, "OnDestroy");
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }
    }
}
