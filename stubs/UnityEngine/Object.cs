// Stand-in for the game engine: the base of objects and assets, with Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        /// <summary>
        /// Copies the whole hierarchy of a GameObject (or of a component's GameObject), names the
        /// copy original + "(Clone)", and wakes it before returning.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = copyHierarchy(source, map);
            foreach (var pair in map)
                if (pair.Key is Component c && !(c is Transform))
                {
                    copyFields(c, pair.Value, map);
                    if (c is Renderer r)
                        ((Renderer)pair.Value).enabled = r.enabled;
                }
            copy.name = source.name + "(Clone)";
            copy.transform.parent = parent;
            Engine.wake(copy);
            return (T)map[original];
        }

        static GameObject copyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.position = source.transform.position;
            copy.transform.localScale = source.transform.localScale;
            foreach (var c in source.components)
            {
                var cc = (Component)Activator.CreateInstance(c.GetType());
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.children)
                copyHierarchy(child.gameObject, map).transform.parent = copy.transform;
            return copy;
        }

        // Public fields are copied; references into the copied hierarchy point at their copies;
        // serializable classes, lists and arrays are copied, not shared; other fields are left.
        static void copyFields(object from, object to, Dictionary<Object, Object> map)
        {
            // Only public fields are copied; Unity also copies private fields marked
            // SerializeField.
            foreach (var f in from.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                if (copyable(f.FieldType))
                    f.SetValue(to, copyValue(f.GetValue(from), map));
        }

        static bool copyable(Type t)
        {
            if (t.IsArray)
                return copyable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return copyable(t.GetGenericArguments()[0]);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object copyValue(object value, Dictionary<Object, Object> map)
        {
            // A null field of a [Serializable] class stays null in the copy, while Unity's
            // serialization gives the copy a new default instance.
            if (value == null || value is string || value.GetType().IsValueType)
                return value;
            if (value is Object o)
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value is IList list)
            {
                var copy = value is Array a ? Array.CreateInstance(a.GetType().GetElementType(), a.Length) : (IList)Activator.CreateInstance(value.GetType());
                for (int i = 0; i < list.Count; i++)
                {
                    if (copy is Array ca)
                        ca.SetValue(copyValue(list[i], map), i);
                    else
                        copy.Add(copyValue(list[i], map));
                }
                return copy;
            }
            var obj = RuntimeHelpers.GetUninitializedObject(value.GetType());
            copyFields(value, obj, map);
            return obj;
        }

        /// <summary>
        /// Takes an object, or a component alone, out of the game at once; twice is harmless.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Object does not override ==, so a destroyed object is not equal to null here as it
            // is in Unity; the destroyed flag is checked instead.
            if (obj == null || obj.destroyed)
                return;
            // Unity delays destruction to the end of the frame; here it takes effect before
            // Destroy returns.
            if (obj is GameObject go)
            {
                go.transform.parent = null;
                Engine.remove(go);
            }
            else if (obj is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                if (c is MonoBehaviour mb)
                    mb.StopAllCoroutines();
            }
            else
                obj.destroyed = true;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            // Only runs the constructor; Unity's CreateInstance also calls Awake and OnEnable on
            // the new object.
            return new T();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }
}
