// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// Transform): a scene of objects with components, activation and a position hierarchy without
// rotation. Nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    public class Object
    {
        private string objectName;

        internal bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value; }
        }

        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.destroyed;
        }

        /// <summary>
        /// As in Unity, a destroyed object equals null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            if (!a || !b)
                return !a && !b;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static Object Instantiate(Object original)
        {
            var gameObject = original as GameObject;
            // Only GameObjects can be cloned in this stub; Unity also clones a component, copying
            // its whole GameObject and returning the copy's matching component.
            if (gameObject == null)
                throw new NotSupportedException("Instantiate: only GameObjects are cloned");
            var clone = gameObject.Clone(null);
            clone.name = gameObject.name + "(Clone)";
            clone.AwakeIfActive();
            return clone;
        }

        /// <summary>
        /// The rotation argument is ignored here, unlike Unity, which applies it to the clone;
        /// Transform in this stub has no rotation at all.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var clone = (GameObject)Instantiate(original);
            clone.transform.position = position;
            return clone;
        }

        public static void Destroy(Object obj)
        {
            // Destruction takes effect at once in this stub: a GameObject is detached and marked,
            // a component leaves its list. Unity defers the actual destruction until after the
            // current Update loop, so the object stays reachable for the rest of that frame.
            if (!obj)
                return;
            var gameObject = obj as GameObject;
            var component = obj as Component;
            if (gameObject != null)
            {
                gameObject.transform.SetParent(null);
                gameObject.MarkDestroyed();
            }
            else if (component != null)
            {
                // A Transform is removed here like any other component; Unity refuses to destroy a
                // Transform and logs an error instead.
                component.destroyed = true;
                component.gameObject.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            active = value;
            AwakeIfActive();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Attach(component);
            var behaviour = component as MonoBehaviour;
            if (activeInHierarchy && behaviour != null)
                Engine.Awake(behaviour);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (var component in components)
                if (component is T)
                    return component as T;
            return null;
        }

        public T GetComponentInChildren<T>() where T : class
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive) where T : class
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T>() where T : class
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        /// <summary>
        /// Calls the named method on every behaviour of this object, private ones too.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var component in components.ToArray())
            {
                var behaviour = component as MonoBehaviour;
                if (behaviour != null)
                    Engine.Invoke(behaviour, methodName, value);
            }
        }

        private void Collect<T>(List<T> found, bool includeInactive) where T : class
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (var component in components)
                if (component is T)
                    found.Add(component as T);
            foreach (var child in transform.children)
                child.gameObject.Collect(found, includeInactive);
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        internal void AwakeIfActive()
        {
            if (!activeInHierarchy)
                return;
            foreach (var component in components.ToArray())
            {
                var behaviour = component as MonoBehaviour;
                if (behaviour != null)
                    Engine.Awake(behaviour);
            }
            foreach (var child in transform.children.ToArray())
                child.gameObject.AwakeIfActive();
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            foreach (var component in components)
                component.destroyed = true;
            foreach (var child in transform.children)
                child.gameObject.MarkDestroyed();
        }

        /// <summary>
        /// Copies this object, its components (field by field) and its children.
        /// </summary>
        internal GameObject Clone(Transform parent)
        {
            var clone = new GameObject(name);
            clone.active = active;
            clone.hideFlags = hideFlags;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localScale = transform.localScale;
            clone.transform.parentTransform = parent;
            if (parent != null)
                parent.children.Add(clone.transform);
            foreach (var component in components)
                if (!(component is Transform))
                    clone.Attach(component.Copy());
            foreach (var child in transform.children)
                child.gameObject.Clone(clone.transform);
            return clone;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : class
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>() where T : class
        {
            return gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal Component Copy()
        {
            // MemberwiseClone copies fields shallowly, so a field that points at another object in
            // the cloned hierarchy still points at the original; Unity's Instantiate remaps such
            // references to the matching objects of the clone.
            var copy = (Component)MemberwiseClone();
            copy.CopyFrom(this);
            return copy;
        }

        /// <summary>
        /// Lets a component that owns mutable state give its copy a state of its own.
        /// </summary>
        protected virtual void CopyFrom(Component original)
        {
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public sealed class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        internal Transform parentTransform;

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Setting the parent keeps the world position, as Unity does.
        /// </summary>
        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            var world = position;
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            if (worldPositionStays)
                position = world;
            gameObject.AwakeIfActive();
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        /// <summary>
        /// Positions combine only offset and scale; Unity's transforms also apply rotation, which
        /// this stub does not have.
        /// </summary>
        public Vector3 TransformPoint(Vector3 point)
        {
            var local = localPosition + Vector3.Scale(localScale, point);
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var local = (parentTransform == null ? point : parentTransform.InverseTransformPoint(point)) - localPosition;
            return new Vector3(Divide(local.x, localScale.x), Divide(local.y, localScale.y), Divide(local.z, localScale.z));
        }

        private static float Divide(float value, float scale)
        {
            return scale == 0f ? 0f : value / scale;
        }
    }
}
