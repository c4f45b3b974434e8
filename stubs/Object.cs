// Stand-in for the Unity engine: UnityEngine.Object and ScriptableObject, with Unity's null
// comparison of destroyed objects, Destroy at the end of the frame and Instantiate as a copy.
// A plain replacement so that the game's scripts build and run outside Unity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52 }

    public class Object
    {
        public string name;
        public HideFlags hideFlags;
        internal bool destroyed;

        internal virtual bool IsAlive => !destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || !a.IsAlive;
            bool bNull = b is null || !b.IsAlive;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => obj != null;

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (!(obj is null))
                Engine.doomed.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!(obj is null))
                obj.DestroyNow();
        }

        /// <summary>
        /// Here this only sets the flag, so a component stays in its object's list and GetComponent
        /// can still return it (it then compares equal to null); Unity removes it and returns the
        /// next match.
        /// </summary>
        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // A component passed here gives a bare instance of its type with no GameObject, unlike
            // Unity, which clones the component's whole GameObject and returns the matching
            // component on the copy.
            if (!(original is GameObject source))
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, null);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<object, object>();
            Engine.building++;
            GameObject root;
            try
            {
                root = CopyTree(source, parent, map);
                foreach (var pair in map)
                    if (pair.Key is Component from && !(from is Transform))
                        CopyFields(from, (Object)pair.Value, map);
            }
            finally
            {
                Engine.building--;
            }
            root.name = source.name + "(Clone)";
            if (parent == null)
                root.transform.position = source.transform.position;
            foreach (var pair in map)
                if (pair.Value is MonoBehaviour script)
                    script.Refresh();
            return (T)(Object)root;
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.active = source.active;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.eulerAngles = source.transform.eulerAngles;
            copy.transform.Attach(parent);
            copy.transform.localPosition = source.transform.localPosition;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components)
                if (!(component is Transform))
                    map[component] = copy.AddComponent(component.GetType());
            foreach (var child in source.transform.children.ToArray())
                CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        /// <summary>Copies the public fields (what Unity serializes); [Serializable] class values are
        /// copied too, references to objects of the copied tree point at their copies.</summary>
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            // Private fields marked with SerializeField are not copied here, though Unity copies
            // them.
            for (var type = from.GetType(); type != typeof(Component) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(from);
                    if (value != null && map != null && map.TryGetValue(value, out object mapped))
                        value = mapped;
                    else
                        value = CloneSerializable(value);
                    field.SetValue(to, value);
                }
            }
            if (from is Behaviour behaviour)
                ((Behaviour)to).enabled = behaviour.enabled;
        }

        static object CloneSerializable(object value)
        {
            if (value == null || value is Object || value is string || !value.GetType().IsClass || !value.GetType().IsDefined(typeof(SerializableAttribute), false))
                return value;
            object copy = Activator.CreateInstance(value.GetType(), true);
            for (var type = value.GetType(); type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(copy, CloneSerializable(field.GetValue(value)));
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var found in FindObjectsOfType<T>())
                return found;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var obj in Engine.objects)
                if (obj.activeInHierarchy)
                    foreach (var component in obj.components)
                        if (component is T match)
                            found.Add(match);
            return found.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }
}
