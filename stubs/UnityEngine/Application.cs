// Stand-in for the game engine: the application, saved prefs and JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>Ends the run after the current frame.</summary>
        public static void Quit()
        {
            Engine.quit = true;
        }

        /// <summary>No browser here: prints the address it would open.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("OpenURL: " + url);
        }
    }

    /// <summary>Values kept in a JSON file (Engine.prefsPath), written on each Set.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedPath;

        static Dictionary<string, string> prefs()
        {
            if (loadedPath != Engine.prefsPath)
            {
                loadedPath = Engine.prefsPath;
                values = File.Exists(loadedPath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(loadedPath)) : new Dictionary<string, string>();
            }
            return values;
        }

        static void set(string key, string value)
        {
            prefs()[key] = value;
            File.WriteAllText(loadedPath, JsonSerializer.Serialize(values));
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return prefs().TryGetValue(key, out var v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static int GetInt(string key, int defaultValue)
        {
            return prefs().TryGetValue(key, out var v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            return prefs().TryGetValue(key, out var v) ? v : defaultValue;
        }

        public static void SetFloat(string key, float value)
        {
            set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetInt(string key, int value)
        {
            set(key, value.ToString(CultureInfo.InvariantCulture));
        }

        public static void SetString(string key, string value)
        {
            set(key, value);
        }
    }

    /// <summary>
    /// Public fields of serializable classes, enums as numbers, by System.Text.Json. Like the
    /// engine's it never writes null: a string is written "", a class as its default values, a
    /// list or array as [].
    /// </summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { fieldsOnly } }
        };

        /// <summary>
        /// Public fields of any class are written here, [Serializable] or not, and private fields
        /// never, while Unity writes only [Serializable] types and also private fields marked
        /// SerializeField.
        /// </summary>
        static void fieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
                return;
            if (info.CreateObject == null && !info.Type.IsAbstract)
                info.CreateObject = () => RuntimeHelpers.GetUninitializedObject(info.Type);
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                var p = info.Properties[i];
                if (!(p.AttributeProvider is System.Reflection.FieldInfo))
                {
                    info.Properties.RemoveAt(i);
                    continue;
                }
                var get = p.Get;
                var type = p.PropertyType;
                if (get != null && !type.IsValueType)
                    p.Get = o => get(o) ?? empty(type);
            }
        }

        static object empty(Type type)
        {
            if (type == typeof(string))
                return "";
            if (type.IsArray)
                return Array.CreateInstance(type.GetElementType(), 0);
            return type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
        }

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }
}
