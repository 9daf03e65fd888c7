// A plain stand-in for the Unity engine, not part of the game: objects, the scene and the player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static bool operator ==(Object a, Object b) => IsAlive(a) ? ReferenceEquals(a, b) : !IsAlive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        /// <summary>
        /// Destroying a component here only queues it. At the frame's end it is flagged destroyed,
        /// so it compares equal to null. It still stays in its object's component list,
        /// GetComponent still returns it, it still gets Update, and it gets no OnDisable or
        /// OnDestroy. Unity instead removes the component and sends both messages.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                PlayerLoop.doomed.Add(obj);
            }
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Instantiate(original, position, rotation, null);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject copy = original.Copy(parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.Refresh();
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            GameObject copy = original.Copy(parent);
            if (instantiateInWorldSpace)
            {
                copy.transform.position = original.transform.position;
                copy.transform.rotation = original.transform.rotation;
            }

            copy.Refresh();
            return copy;
        }

        public static T FindFirstObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).FirstOrDefault();

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            return PlayerLoop.scene.Where(g => findObjectsInactive == FindObjectsInactive.Include || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = Add(new Transform());
            PlayerLoop.scene.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = Add(new T());
            Refresh();
            return component;
        }

        public void SetActive(bool value)
        {
            active = value;
            Refresh();
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        internal List<GameObject> Tree() => transform.children.SelectMany(child => child.gameObject.Tree()).Prepend(this).ToList();

        T Add<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // Sends Awake, OnEnable and OnDisable to the behaviours below whose place in the active hierarchy changed.
        internal void Refresh()
        {
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                bool live = activeInHierarchy;
                if (live && !behaviour.awake)
                {
                    behaviour.awake = true;
                    behaviour.Send("Awake");
                }

                if (live != behaviour.live)
                {
                    behaviour.live = live;
                    PlayerLoop.routines.RemoveAll(routine => routine.owner == behaviour);
                    behaviour.Send(live ? "OnEnable" : "OnDisable");
                }
            }

            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.Refresh();
            }
        }

        // Copies the hierarchy without messages; references inside it point at the copy's own objects.
        internal GameObject Copy(Transform parent)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(parent, copies);
            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                for (Type type = pair.Key.GetType(); type != null; type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                        {
                            object value = field.GetValue(pair.Key);
                            // A field holding a list or array is copied as the same instance, so
                            // the clone shares it with the original and Object references inside
                            // it are not redirected, unlike Unity, which serializes such fields
                            // into new collections.
                            field.SetValue(pair.Value, value is Object reference && copies.TryGetValue(reference, out Object inside) ? inside : value);
                        }
                    }
                }
            }

            copy.name = name + "(Clone)";
            return copy;
        }

        GameObject CopyTree(Transform parent, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(name) { active = active };
            copy.transform.Attach(parent);
            copies[this] = copy;
            copies[transform] = copy.transform;
            foreach (Component component in components.Skip(1))
            {
                copies[component] = copy.Add((Component)Activator.CreateInstance(component.GetType()));
            }

            foreach (Transform child in transform.children)
            {
                child.gameObject.CopyTree(copy.transform, copies);
            }

            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awake, live, started;

        public void StartCoroutine(IEnumerator routine) => PlayerLoop.Resume(this, routine);

        // Calls a message as Unity does, private ones too; what it throws is written out and play goes on.
        internal void Send(string message)
        {
            try
            {
                GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
            }
            catch (TargetInvocationException exception)
            {
                Console.Error.WriteLine(exception.InnerException);
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent { get; private set; }
        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);
        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 inParent = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? inParent : parent.TransformPoint(inParent);
        }

        Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = parent == null ? point : parent.InverseTransformPoint(point);
            return Vector3.Scale(Quaternion.Inverse(localRotation) * (inParent - localPosition), new Vector3(1f / localScale.x, 1f / localScale.y, 1f / localScale.z));
        }

        public void SetParent(Transform parent)
        {
            Vector3 oldPosition = position;
            Quaternion oldRotation = rotation;
            Attach(parent);
            // Only world position and rotation are kept; localScale is left as it was, unlike
            // Unity's SetParent, which also adjusts localScale to keep the world scale.
            position = oldPosition;
            rotation = oldRotation;
            gameObject.Refresh();
        }

        internal void Attach(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// A root transform gives 0 here, unlike Unity, which gives its place among the scene's
        /// root objects.
        /// </summary>
        public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // On a root transform this throws because parent is null, unlike Unity, which reorders
            // the root objects.
            parent.children.Remove(this);
            parent.children.Insert(index, this);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);
    }

    // The host's side: it drives the frames, each with the delta time it gives, and starts each scene afresh.
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator body, int frame)> routines = new List<(MonoBehaviour, IEnumerator, int)>();
        static int frameCount;

        public static void Clear()
        {
            scene.Clear();
            doomed.Clear();
            routines.Clear();
            Time.time = 0f;
            Application.quitRequested = false;
        }

        public static void Frame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            List<MonoBehaviour> behaviours = Live();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.live && !behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Send("Start");
                }
            }

            Send(behaviours, "Update");
            foreach (var routine in routines.ToList())
            {
                // Only WaitForSecondsRealtime holds a routine back; any other yielded value, a
                // nested IEnumerator included, just resumes it on a later frame, unlike Unity,
                // which runs a yielded IEnumerator as a nested coroutine.
                bool waiting = routine.body.Current is WaitForSecondsRealtime wait && Time.time < wait.until;
                if (routine.frame < frameCount && !waiting && routines.Remove(routine))
                {
                    Resume(routine.owner, routine.body);
                }
            }

            GUI.drawn.Clear();
            Send(Live(), "OnGUI");
            GUI.clicked = null;
            Gizmos.lines.Clear();
            Send(Live(), "OnDrawGizmos");
            InputSystem.Keyboard.current.pressed.Clear();
            InputSystem.Keyboard.current.released.Clear();
            while (doomed.Count > 0)
            {
                Object target = doomed[0];
                doomed.RemoveAt(0);
                if (target is GameObject gameObject && !gameObject.destroyed)
                {
                    List<GameObject> tree = gameObject.Tree();
                    gameObject.destroyed = true;
                    gameObject.Refresh();
                    foreach (GameObject member in tree)
                    {
                        foreach (MonoBehaviour behaviour in member.components.OfType<MonoBehaviour>().Where(b => b.awake))
                        {
                            behaviour.Send("OnDestroy");
                        }

                        member.components.ForEach(component => component.destroyed = true);
                        member.destroyed = true;
                        scene.Remove(member);
                    }

                    gameObject.transform.Attach(null);
                }

                target.destroyed = true;
            }
        }

        internal static void Resume(MonoBehaviour owner, IEnumerator body)
        {
            try
            {
                if (body.MoveNext())
                {
                    routines.Add((owner, body, frameCount));
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
            }
        }

        static List<MonoBehaviour> Live() => scene.SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.live).ToList();

        static void Send(List<MonoBehaviour> behaviours, string message)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.live && behaviour.started)
                {
                    behaviour.Send(message);
                }
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public class WaitForSecondsRealtime
    {
        internal readonly float until;

        public WaitForSecondsRealtime(float time)
        {
            // The time is measured on Time.time, which only the host's Frame calls advance, unlike
            // Unity, which waits in real time.
            until = Time.time + time;
        }
    }

    public static class Debug
    {
        public static void Log(object message, Object context) => Console.WriteLine(message);
        public static void LogError(object message, Object context) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static bool quitRequested { get; internal set; }
        /// <summary>
        /// This only sets a flag for the host to read, unlike Unity's Quit, which ends the player.
        /// </summary>
        public static void Quit() => quitRequested = true;
    }

    public class SerializeField : Attribute
    {
    }

    public class MinAttribute(float min) : Attribute
    {
        public readonly float min = min;
    }

    public class RangeAttribute(float min, float max) : Attribute
    {
        public readonly float min = min, max = max;
    }

    public class TooltipAttribute(string tooltip) : Attribute
    {
        public readonly string tooltip = tooltip;
    }
}
