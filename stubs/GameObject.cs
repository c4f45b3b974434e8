// Stand-in for the Unity engine: GameObject, Component, Transform, Behaviour and MonoBehaviour,
// with activation, messages found by name, coroutines and invokes. A plain replacement so that
// the game's scripts build and run outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        internal bool active = true;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.objects.Add(this);
            foreach (var type in components)
                if (type != typeof(RectTransform))
                    AddComponent(type);
        }

        public Transform transform { get; }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            active = value;
            RefreshTree();
        }

        internal void RefreshTree()
        {
            foreach (var component in components.ToArray())
                if (component is MonoBehaviour script)
                    script.Refresh();
            foreach (var child in transform.children.ToArray())
                child.gameObject.RefreshTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour script)
            {
                Engine.scripts.Add(script);
                script.Refresh();
            }
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var component in components)
                if (type.IsInstanceOfType(component))
                    return component;
            return null;
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
                return default;
            var own = GetComponent(typeof(T));
            if (own != null)
                return (T)(object)own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        public T GetComponentInParent<T>()
        {
            for (var node = transform; node != null; node = node.parent)
            {
                var found = node.gameObject.GetComponent(typeof(T));
                if (found != null)
                    return (T)(object)found;
            }
            return default;
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public static GameObject FindGameObjectWithTag(string tag)
        {
            var found = FindGameObjectsWithTag(tag);
            return found.Length > 0 ? found[0] : null;
        }

        /// <summary>
        /// An undefined tag gives an empty array here, and so null from FindGameObjectWithTag,
        /// unlike Unity, which throws for a tag that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.objects.FindAll(obj => obj.tag == tag && obj.activeInHierarchy).ToArray();
        }

        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            foreach (var child in transform.children.ToArray())
                child.gameObject.DestroyNow();
            destroyed = true;
            RefreshTree();
            transform.Attach(null);
            Engine.objects.Remove(this);
            Engine.scripts.RemoveAll(script => script.gameObject == this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        internal override bool IsAlive => !destroyed && gameObject != null && !gameObject.destroyed;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    /// <summary>Position, scale and parent, with no rotation of children: the angles are only kept.</summary>
    public class Transform : Component
    {
        Vector3 euler;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localPosition { get; set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + Vector3.Scale(parent.lossyScale, localPosition);
            set
            {
                if (parent == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 scale = parent.lossyScale;
                Vector3 offset = value - parent.position;
                localPosition = new Vector3(offset.x / scale.x, offset.y / scale.y, offset.z / scale.z);
            }
        }

        /// <summary>Read back between 0 and 360, as in Unity.</summary>
        public Vector3 eulerAngles
        {
            get => euler;
            set => euler = new Vector3(Mathf.Repeat(value.x, 360f), Mathf.Repeat(value.y, 360f), Mathf.Repeat(value.z, 360f));
        }

        public int childCount => children.Count;

        /// <summary>
        /// Only the world position is kept: local scale is left as it was, so lossyScale can change
        /// under the new parent, unlike Unity, which also keeps world scale and rotation.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            Attach(newParent);
            position = world;
        }

        internal void Attach(Transform newParent)
        {
            if (parent != null)
                parent.children.Remove(this);
            parent = newParent;
            if (parent != null)
                parent.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
    }

    public class Behaviour : Component
    {
        bool on = true;

        public bool enabled
        {
            get => on;
            set
            {
                if (on == value)
                    return;
                on = value;
                if (this is MonoBehaviour script)
                    script.Refresh();
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool live;
        internal bool started;

        bool Wanted => Engine.building == 0 && IsAlive && enabled && gameObject.activeInHierarchy;

        /// <summary>Sends Awake, OnEnable and OnDisable as the script's state changes.</summary>
        internal void Refresh()
        {
            // Awake waits here until the script is enabled as well as active, whereas Unity sends
            // Awake to a disabled script as soon as its object is active.
            if (Wanted && !live)
            {
                if (!awoken)
                {
                    awoken = true;
                    Engine.Send(this, "Awake");
                    if (!Wanted)
                        return;
                }
                live = true;
                Engine.Send(this, "OnEnable");
            }
            else if (!Wanted && live)
            {
                live = false;
                Engine.Send(this, "OnDisable");
            }
            if (!IsAlive || !gameObject.activeInHierarchy)
                Engine.routines.RemoveAll(routine => routine.owner == this);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        /// <summary>Runs to the first yield at once.</summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            object[] args = value == null ? new object[0] : new[] { value };
            var body = Engine.Call(this, methodName, args) as IEnumerator;
            if (body == null)
                return null;
            var routine = new Coroutine { owner = this, name = methodName, body = body };
            Engine.routines.Add(routine);
            routine.Advance();
            return routine;
        }

        public void StopCoroutine(string methodName)
        {
            Engine.routines.RemoveAll(routine => routine.owner == this && routine.name == methodName);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.Schedule(this, methodName, time, -1f, () => Engine.Send(this, methodName));
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.Schedule(this, methodName, time, repeatRate, () => Engine.Send(this, methodName));
        }

        public void CancelInvoke(string methodName)
        {
            Engine.timers.RemoveAll(timer => timer.owner == this && timer.name == methodName);
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal string name;
        internal IEnumerator body;
        internal int wakeFrame;
        internal double wakeTime;

        internal void Advance()
        {
            bool more;
            try
            {
                more = body.MoveNext();
            }
            catch (Exception e)
            {
                Engine.Log(e);
                more = false;
            }
            if (!more)
            {
                Engine.routines.Remove(this);
                return;
            }
            wakeFrame = Engine.frame + 1;
            // Any other yielded value, a nested Coroutine included, resumes on the next frame
            // here; Unity waits for a yielded Coroutine to finish.
            wakeTime = body.Current is WaitForSeconds wait ? Engine.now + wait.seconds : 0;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
