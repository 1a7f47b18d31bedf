// Stand-in for the game engine: game objects, their transforms and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool template;
        bool active;

        public Transform transform { get; }

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            this.active = active;
            transform = new Transform { gameObject = this };
            Engine.add(this);
        }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Active in the game: neither destroyed nor a prefab template or inside one, which take no
        /// part in it.
        /// </summary>
        internal bool inGame
        {
            get { return !template && active && !destroyed && (transform.parent == null || transform.parent.gameObject.inGame); }
        }

        public void SetActive(bool value)
        {
            active = value;
            if (value)
                Engine.wake(this);
            else
                Engine.stopCoroutines(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            Engine.wake(this);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            return GetComponent(typeof(T)) as T;
        }

        /// <summary>
        /// The transform is not in components, so asking for Transform gives null here, unlike
        /// Unity, which returns the transform.
        /// </summary>
        public Component GetComponent(Type type)
        {
            return components.Find(c => type.IsInstanceOfType(c));
        }

        public T[] GetComponents<T>() where T : class
        {
            return components.FindAll(c => c is T).ConvertAll(c => c as T).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        Vector3 place;
        public Vector3 localScale = new Vector3(1, 1, 1);

        /// <summary>
        /// A plain stored value: moving a parent does not move its children here, while in Unity a
        /// child's position follows its parent.
        /// </summary>
        public Vector3 position
        {
            get { return place; }
            set { place = value; Engine.changed = true; }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
                Engine.changed = true;
            }
        }

        /// <summary>
        /// Only a direct child's exact name; Unity also accepts a path such as "a/b".
        /// </summary>
        public Transform Find(string childName)
        {
            return children.Find(c => c.name == childName);
        }
    }
}
