/*
 * Reads the JSON files of a data folder in a fixed order and turns every entry into an asset or a
 * GameObject tree, registering each under its name. Creating things and setting their fields are
 * split apart: creation queues closures in fills, and build runs them only after every file is
 * loaded, so a name may refer to anything in any file. Field values go through fill and convert,
 * which resolve names with find, hook event handlers and recurse into lists and nested values.
 * Scene roots start inactive and are switched on last, after the assets' lists are rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The start. With the engine, a scene held the game's objects and their settings; here they are
/// built from the plain data files in data/ and handed to the engine's player loop. Each file maps
/// names to definitions: an asset's public fields, or an object's components (each with its public
/// fields), children and place, with "*" holding what every definition of the file shares. A
/// reference is a name, looked for first in the object's own hierarchy and then among all names;
/// a SpriteRenderer or AudioSource field left out is the object's own.
/// </summary>
public class SceneLoader
{
    /// <summary>
    /// Every registered object under its name; duplicates are kept in order of registration, and
    /// find takes the first whose type fits. Glyph bitmaps and prefab instances are never added
    /// here.
    /// </summary>
    Dictionary<string, List<UnityEngine.Object>> named = new Dictionary<string, List<UnityEngine.Object>>();
    /// <summary>
    /// All GameObjects of one tree map to the same list instance, made for the root and appended to
    /// by each descendant, so a lookup from any member scans the whole tree from the root down, in
    /// creation order.
    /// </summary>
    Dictionary<GameObject, List<GameObject>> hierarchies = new Dictionary<GameObject, List<GameObject>>();
    /// <summary>
    /// Merged definitions by key across all files, a later key overwriting an earlier one; a
    /// {"prefab": name} child can only use a definition loaded before it.
    /// </summary>
    Dictionary<string, JsonObject> definitions = new Dictionary<string, JsonObject>();
    /// <summary>
    /// Assets whose lists build rebuilds after the fills: the glyph bitmaps and everything made by
    /// makeAsset, but not the font's BitmapManager.
    /// </summary>
    List<UnityEngine.Object> assets = new List<UnityEngine.Object>();
    List<GameObject> activeRoots = new List<GameObject>();
    List<Action> fills = new List<Action>();

    public static void Main(string[] args)
    {
        build(Path.Combine(AppContext.BaseDirectory, "data"));
        Engine.Run();
    }

    /// <summary>
    /// Builds the scene from the data folder: assets, prefab templates, then the scene objects,
    /// which wake once all fields are set. GameController starts on the first frame.
    /// </summary>
    public static GameController build(string folder)
    {
        var loader = new SceneLoader();
        loader.loadFont(read(folder, "font.json"));
        loader.load(read(folder, "keywords.json"), typeof(Keyword), false);
        loader.load(read(folder, "levels.json"), typeof(OriginalMazeInfo), false);
        loader.load(read(folder, "items.json"), null, true);
        loader.load(read(folder, "creatures.json"), null, true);
        loader.load(read(folder, "prefabs.json"), null, true);
        // Only the scene file is loaded without the prefab flag, so only its objects are live;
        // items, creatures and prefabs become templates.
        loader.load(read(folder, "scene.json"), null, false);
        // Runs the queued fills in the order things were built; references and handlers are
        // resolved here, so a name that matches nothing throws InvalidDataException at this point.
        foreach (var fill in loader.fills)
            fill();
        // Runs after the fills, so lists set from JSON are kept and only fields still null become
        // empty.
        foreach (var asset in loader.assets)
        {
            // The editor filled these lists when the assets were made.
            emptyLists(asset);
            (asset as Bitmap)?.createBoolLists();
            (asset as VectorListArray)?.createVectorLists();
            (asset as OriginalMazeInfo)?.createItemList();
        }
        // A root with "active": false was never added to activeRoots and stays off.
        foreach (var root in loader.activeRoots)
            root.SetActive(true);
        // Looked up among all names only; throws InvalidDataException if no object named
        // gameController carries a GameController.
        return (GameController)loader.find("gameController", typeof(GameController), null);
    }

    static JsonObject read(string folder, string file)
    {
        // The file's root must be a JSON object, or AsObject throws.
        return JsonNode.Parse(File.ReadAllText(Path.Combine(folder, file))).AsObject();
    }

    void add(string name, UnityEngine.Object obj)
    {
        if (!named.ContainsKey(name))
            named[name] = new List<UnityEngine.Object>();
        named[name].Add(obj);
    }

    /// <summary>
    /// Each character of the font is an 8x8 bitmap, eight hex lines; the last is the fallback.
    /// </summary>
    void loadFont(JsonObject font)
    {
        var manager = ScriptableObject.CreateInstance<BitmapManager>();
        var bitmaps = new List<Bitmap>();
        var characters = "";
        // Keys are taken in file order and each must be a single character for characters[i] to
        // pair with bitmaps[i]; a longer key would add several characters for one bitmap and shift
        // every pair after it.
        foreach (var glyph in font)
        {
            var bitmap = ScriptableObject.CreateInstance<Bitmap>();
            bitmap.name = "glyph " + glyph.Key;
            bitmap.hexValueStrings = ((string)glyph.Value).Split(' ');
            bitmaps.Add(bitmap);
            // Glyphs go into assets for createBoolLists but not into named, so no field can refer
            // to one by name.
            assets.Add(bitmap);
            characters += glyph.Key;
        }
        manager.bitmaps = bitmaps.ToArray();
        manager.characters = characters.ToCharArray();
        manager.name = "font";
        add(manager.name, manager);
    }

    void load(JsonObject file, Type assetType, bool prefabs)
    {
        // The "*" entry is merged into every other entry of this file only and is never built
        // itself.
        var shared = file["*"]?.AsObject();
        foreach (var entry in file)
        {
            if (entry.Key == "*")
                continue;
            var definition = merge(shared, entry.Value.AsObject());
            definitions[entry.Key] = definition;
            // A "components" key, even an empty one, makes the entry a GameObject; any other entry
            // becomes an asset.
            if (null != definition["components"])
            {
                var go = makeObject(entry.Key, definition, null, prefabs, true);
                // A missing "active" counts as true.
                if (!prefabs && (bool?)definition["active"] != false)
                    activeRoots.Add(go);
            }
            else
                makeAsset(entry.Key, definition, assetType);
        }
    }

    static JsonObject merge(JsonObject shared, JsonObject definition)
    {
        // Every node is cloned because a JsonNode can have only one parent; assigning a node that
        // still belongs to the file would throw.
        var result = (JsonObject)(shared?.DeepClone() ?? new JsonObject());
        foreach (var entry in definition)
        {
            // Components merge field by field, while every other key, children and position
            // included, replaces the shared value whole. Example: shared
            // {"SpriteRenderer":{"sortingOrder":1}} with entry
            // {"SpriteRenderer":{"sprite":"wall"}} gives one SpriteRenderer with both fields.
            if (entry.Key == "components" && result["components"] is JsonObject components)
            {
                foreach (var component in entry.Value.AsObject())
                {
                    var fields = components[component.Key]?.AsObject();
                    if (null == fields)
                        components[component.Key] = fields = new JsonObject();
                    foreach (var field in component.Value.AsObject())
                        fields[field.Key] = field.Value?.DeepClone();
                }
            }
            else
                result[entry.Key] = entry.Value?.DeepClone();
        }
        return result;
    }

    void makeAsset(string name, JsonObject definition, Type assetType)
    {
        var typeName = (string)definition["type"];
        // Removed so that fill does not look for a field named type.
        definition.Remove("type");
        // In a file loaded with a null default type, every asset entry needs "type", since
        // Activator.CreateInstance throws on a null type.
        var type = null == typeName ? assetType : typeNamed(typeName);
        UnityEngine.Object asset;
        if (type == typeof(Sprite))
        {
            // A blank placeholder of one colour.
            int width = (int)definition["width"], height = (int)definition["height"];
            var texture = new Texture2D(width, height);
            var color = definition["color"].Deserialize<float[]>();
            // Every pixel gets the first three values of color with alpha 1; ConvertAll over a
            // fresh width*height array only supplies the count, so 4 by 2 gives 8 pixels. No other
            // key of a Sprite definition is read.
            texture.SetPixels(Array.ConvertAll(new Color[width * height], c => new Color(color[0], color[1], color[2])));
            texture.Apply();
            asset = Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0, 0));
        }
        else
        {
            // The type needs a public parameterless constructor; its fields are set later with no
            // object context, so every name it holds is looked up among all names.
            asset = (UnityEngine.Object)Activator.CreateInstance(type);
            fills.Add(() => fill(asset, definition, null));
        }
        asset.name = name;
        add(name, asset);
        assets.Add(asset);
    }

    /// <summary>
    /// A child defined as {"prefab": name} is built from that prefab's definition, as an instance
    /// of it kept under its name.
    /// </summary>
    GameObject makeObject(string name, JsonObject definition, GameObject parent, bool prefab, bool register)
    {
        if (null != definition["prefab"])
        {
            // The child's own keys, position included, are dropped: it takes the prefab's
            // definition whole and keeps only its own name. With register false, neither it nor
            // its descendants enter named, so they are reached only through their own tree.
            definition = definitions[(string)definition["prefab"]];
            register = false;
        }
        var go = prefab ? Engine.NewPrefab(name) : new GameObject(name);
        // Only scene roots are switched off here; a child keeps its own flag and is off through
        // its root until build activates that root. A prefab template is not switched off.
        if (null == parent && !prefab)
            go.SetActive(false);
        go.transform.parent = parent?.transform;
        if ((bool?)definition["active"] == false)
            go.SetActive(false);
        var hierarchy = null == parent ? new List<GameObject>() : hierarchies[parent];
        hierarchy.Add(go);
        hierarchies[go] = hierarchy;
        if (register)
            add(name, go);
        // Only x and y are read; z is set to 0, and the scale's z to 1.
        var place = definition["position"]?.Deserialize<float[]>();
        if (null != place)
            go.transform.position = new Vector3(place[0], place[1], 0);
        var scale = definition["scale"]?.Deserialize<float[]>();
        if (null != scale)
            go.transform.localScale = new Vector3(scale[0], scale[1], 1);
        foreach (var component in definition["components"]?.AsObject() ?? new JsonObject())
        {
            // Components are added now but filled later with this object as context, so a field
            // can name a component declared after its own.
            var c = go.AddComponent(typeNamed(component.Key));
            var fields = component.Value.AsObject();
            fills.Add(() => fill(c, fields, go));
        }
        // Children are always made with prefab false, as plain objects under this one, and inherit
        // register.
        foreach (var child in definition["children"]?.AsObject() ?? new JsonObject())
            makeObject(child.Key, child.Value.AsObject(), go, false, register);
        return go;
    }

    static Type typeNamed(string name)
    {
        // Game types come first, by full name, so a global-namespace type named like an engine
        // class shadows it; the engine's assembly is then tried under UnityEngine and
        // UnityEngine.UI.
        return typeof(SceneLoader).Assembly.GetType(name)
            ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name)
            ?? typeof(GameObject).Assembly.GetType("UnityEngine.UI." + name)
            ?? throw new InvalidDataException("no type " + name);
    }

    void fill(object target, JsonObject fields, GameObject context)
    {
        var type = target.GetType();
        foreach (var entry in fields)
        {
            // A public field is preferred to a property of the same name; the current value is
            // passed on so that events and nested values are added to rather than replaced.
            var field = type.GetField(entry.Key);
            if (null != field)
                field.SetValue(target, convert(entry.Value, field.FieldType, context, field.GetValue(target)));
            else
            {
                var property = type.GetProperty(entry.Key) ?? throw new InvalidDataException(type.Name + " has no field " + entry.Key);
                property.SetValue(target, convert(entry.Value, property.PropertyType, context, property.GetValue(target)));
            }
        }
        // After the JSON keys, any public SpriteRenderer or AudioSource field still null takes the
        // first such component of the context object, or stays null if it has none.
        if (target is MonoBehaviour)
        {
            foreach (var field in type.GetFields())
                if ((field.FieldType == typeof(SpriteRenderer) || field.FieldType == typeof(AudioSource)) && null == field.GetValue(target))
                    field.SetValue(target, context.GetComponent(field.FieldType));
        }
    }

    object convert(JsonNode node, Type type, GameObject context, object current)
    {
        if (null == node)
            return null;
        // Any engine object, asset or component, is given as a name and resolved by find, which
        // throws if nothing fits.
        if (typeof(UnityEngine.Object).IsAssignableFrom(type))
            return find((string)node, type, context);
        // An event field must already hold an instance, since the test is on the current value;
        // the handler is added as a listener and the same event returned.
        if (current is UnityEvent clicked)
        {
            var call = handler((string)node);
            clicked.AddListener(call);
            return clicked;
        }
        if (current is UnityEvent<float> changed)
        {
            var call = handler((string)node);
            // The float the event passes is dropped, because handlers take no arguments.
            changed.AddListener(value => call());
            return changed;
        }
        if (type.IsArray || type.IsGenericType)
        {
            // A generic type is treated as a list of its first type argument and made with its
            // parameterless constructor; each element is converted with no current value but the
            // same context, so ["a","b"] for a List<Sprite> makes two find calls.
            var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
            var items = node.AsArray();
            var list = type.IsArray ? Array.CreateInstance(elementType, items.Count) : (IList)Activator.CreateInstance(type);
            for (int i = 0; i < items.Count; i++)
            {
                var value = convert(items[i], elementType, context, null);
                if (list is Array array)
                    array.SetValue(value, i);
                else
                    list.Add(value);
            }
            return list;
        }
        if (type.IsEnum)
            return node.GetValueKind() == JsonValueKind.String ? Enum.Parse(type, (string)node) : Enum.ToObject(type, (int)node);
        if (type.IsPrimitive || type == typeof(string))
            return node.Deserialize(type);
        // Structs and plain classes are filled key by key: a struct's current value arrives boxed,
        // so the filled box is returned and keys the JSON omits keep their values; with no current
        // value an uninitialized instance is made and no constructor or field initializer runs.
        var obj = current ?? RuntimeHelpers.GetUninitializedObject(type);
        fill(obj, node.AsObject(), context);
        return obj;
    }

    /// <summary>"objectName.method" calls that method of a behaviour of the object.</summary>
    Action handler(string spec)
    {
        var parts = spec.Split('.');
        // The object is looked up among all names only, never through a hierarchy, so an object
        // inside a prefab instance cannot be named; a spec with no dot throws
        // IndexOutOfRangeException.
        var go = (GameObject)find(parts[0], typeof(GameObject), null);
        foreach (var behaviour in go.GetComponents<MonoBehaviour>())
        {
            // The first behaviour, in component order, with a public parameterless method of that
            // name wins; the method is found once, and each call then invokes it by reflection.
            var method = behaviour.GetType().GetMethod(parts[1], Type.EmptyTypes);
            if (null != method)
                return () => method.Invoke(behaviour, null);
        }
        throw new InvalidDataException("no method " + spec);
    }

    UnityEngine.Object find(string name, Type type, GameObject context)
    {
        if (null != context)
        {
            // The context's whole tree is searched first, so a name used both there and elsewhere
            // resolves to the one in the same tree; an object of that name whose type does not fit
            // is passed over.
            foreach (var go in hierarchies[context])
            {
                var match = go.name == name ? pick(go, type) : null;
                if (null != match)
                    return match;
            }
        }
        foreach (var obj in named.GetValueOrDefault(name, new List<UnityEngine.Object>()))
        {
            var match = pick(obj, type);
            if (null != match)
                return match;
        }
        throw new InvalidDataException("no " + type.Name + " named " + name);
    }

    static UnityEngine.Object pick(UnityEngine.Object obj, Type type)
    {
        if (type.IsInstanceOfType(obj))
            return obj;
        // A component type asked of a GameObject gives its first component of that type, so a Door
        // field naming door1 gets door1's Door; null lets the search go on.
        return (obj is GameObject go && typeof(Component).IsAssignableFrom(type)) ? go.GetComponent(type) : null;
    }

    static void emptyLists(UnityEngine.Object asset)
    {
        foreach (var field in asset.GetType().GetFields())
        {
            if (null != field.GetValue(asset))
                continue;
            // Only null fields change: an array becomes an empty array of its element type, any
            // other generic type a new instance from its parameterless constructor.
            if (field.FieldType.IsArray)
                field.SetValue(asset, Array.CreateInstance(field.FieldType.GetElementType(), 0));
            else if (field.FieldType.IsGenericType)
                field.SetValue(asset, Activator.CreateInstance(field.FieldType));
        }
    }
}
