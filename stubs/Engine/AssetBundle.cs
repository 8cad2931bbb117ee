// Stand-in for the Unity engine: AssetBundle, read from a bundle data file (JSON: asset path -> asset)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads a JSON text file of asset definitions instead of a bundle built by Unity. A
        /// missing file logs an error and gives null, as in Unity.
        /// </summary>
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            var bundle = new AssetBundle();
            bundle.name = Path.GetFileName(path);
            var options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path), options))
            {
                new BundleReader(bundle.assets, path).Read(doc.RootElement);
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        public Object LoadAsset(string name, Type type)
        {
            // In this stub a null name gives null, whereas Unity throws for a null or empty asset
            // name.
            if (name == null || !assets.TryGetValue(name, out Object asset))
            {
                return null;
            }
            if (type.IsInstanceOfType(asset))
            {
                return asset;
            }
            return asset is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }
    }

    // Builds the assets of one bundle data file: first every object (prefab hierarchies with their
    // components), then every member value, so references may point anywhere in the bundle.
    internal sealed class BundleReader
    {
        private sealed class Pending
        {
            public object target;
            public JsonElement members;
            public bool topLevel;
            public GameObject root;
            public string where;
        }

        private static readonly Dictionary<string, List<Type>> typeIndex = new Dictionary<string, List<Type>>();
        private static int indexedAssemblies;

        private readonly Dictionary<string, Object> assets;
        private readonly string file;
        private readonly List<Pending> pending = new List<Pending>();

        public BundleReader(Dictionary<string, Object> assets, string file)
        {
            this.assets = assets;
            this.file = file;
        }

        public void Read(JsonElement root)
        {
            foreach (JsonProperty entry in root.EnumerateObject())
            {
                assets[entry.Name] = Create(entry.Name, entry.Value);
            }
            foreach (Pending p in pending)
            {
                foreach (JsonProperty member in p.members.EnumerateObject())
                {
                    if (p.topLevel && (member.Name == "type" || member.Name == "fields"))
                    {
                        continue;
                    }
                    SetMember(p.target, member.Name, member.Value, p.root, p.where);
                }
            }
        }

        private Object Create(string path, JsonElement def)
        {
            string typeName = def.GetProperty("type").GetString();
            string where = file + ": " + path;
            if (typeName == "GameObject")
            {
                return BuildNode(def.GetProperty("root"), Path.GetFileNameWithoutExtension(path), null, where);
            }
            Type type = FindType(typeName, typeof(Object), where);
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = Path.GetFileNameWithoutExtension(path);
            if (def.TryGetProperty("fields", out JsonElement fields))
            {
                pending.Add(new Pending { target = asset, members = fields, where = where });
            }
            pending.Add(new Pending { target = asset, members = def, topLevel = true, where = where });
            return asset;
        }

        private GameObject BuildNode(JsonElement node, string fallbackName, GameObject root, string where)
        {
            string name = node.TryGetProperty("name", out JsonElement n) ? n.GetString() : fallbackName;
            GameObject go = Engine.NewAsset(name);
            root = root ?? go;
            where = where + " > " + name;
            if (node.TryGetProperty("tag", out JsonElement tag))
            {
                go.tag = tag.GetString();
            }
            if (node.TryGetProperty("layer", out JsonElement layer))
            {
                go.layer = layer.ValueKind == JsonValueKind.Number ? layer.GetInt32() : LayerMask.NameToLayer(layer.GetString());
                if (go.layer < 0)
                {
                    throw new InvalidDataException(where + ": unknown layer " + layer.GetString());
                }
            }
            if (node.TryGetProperty("position", out JsonElement position))
            {
                go.transform.localPosition = (Vector3)Convert(position, typeof(Vector3), root, null, where);
            }
            if (node.TryGetProperty("rotation", out JsonElement rotation))
            {
                go.transform.localRotation = (Quaternion)Convert(rotation, typeof(Quaternion), root, null, where);
            }
            if (node.TryGetProperty("scale", out JsonElement scale))
            {
                go.transform.localScale = (Vector3)Convert(scale, typeof(Vector3), root, null, where);
            }
            if (node.TryGetProperty("components", out JsonElement components))
            {
                foreach (JsonElement def in components.EnumerateArray())
                {
                    string typeName = def.GetProperty("type").GetString();
                    Type type = FindType(typeName, typeof(Component), where);
                    if (typeof(UI.Graphic).IsAssignableFrom(type) && !(go.transform is RectTransform))
                    {
                        // A UI object is laid out by a RectTransform, which the data may leave out.
                        go.AddComponentInternal(typeof(RectTransform));
                    }
                    Component c = type == typeof(Transform) ? go.transform : go.AddComponentInternal(type);
                    if (def.TryGetProperty("enabled", out JsonElement enabled))
                    {
                        SetMember(c, "enabled", enabled, root, where);
                    }
                    if (def.TryGetProperty("events", out JsonElement events))
                    {
                        if (!(c is Animator animator))
                        {
                            throw new InvalidDataException(where + ": clip events on a " + typeName + ", not an Animator");
                        }
                        animator.events = ReadEvents(events);
                    }
                    if (def.TryGetProperty("fields", out JsonElement fields))
                    {
                        pending.Add(new Pending { target = c, members = fields, root = root, where = where + " (" + typeName + ")" });
                    }
                }
            }
            if (node.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement child in children.EnumerateArray())
                {
                    BuildNode(child, "GameObject", root, where).transform.SetParent(go.transform, false);
                }
            }
            if (node.TryGetProperty("active", out JsonElement active))
            {
                go.SetActive(active.GetBoolean());
            }
            return go;
        }

        // "events": { "Trigger or bool": [ [seconds, "Method"], ... ] }
        private static AnimatorEvent[] ReadEvents(JsonElement events)
        {
            var result = new List<AnimatorEvent>();
            foreach (JsonProperty parameter in events.EnumerateObject())
            {
                foreach (JsonElement e in parameter.Value.EnumerateArray())
                {
                    result.Add(new AnimatorEvent { parameter = parameter.Name, time = e[0].GetSingle(), method = e[1].GetString() });
                }
            }
            return result.ToArray();
        }

        // Members are instance fields of any access or settable properties, on the type or a base type.
        private void SetMember(object target, string name, JsonElement value, GameObject root, string where)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, flags);
                if (f != null)
                {
                    f.SetValue(target, Convert(value, f.FieldType, root, f.GetValue(target), where + "." + name));
                    return;
                }
                PropertyInfo p = t.GetProperty(name, flags);
                if (p != null && p.GetSetMethod(true) != null)
                {
                    object current = p.GetGetMethod(true) != null ? p.GetValue(target) : null;
                    p.SetValue(target, Convert(value, p.PropertyType, root, current, where + "." + name));
                    return;
                }
            }
            throw new InvalidDataException(where + ": " + target.GetType().Name + " has no field or settable property " + name);
        }

        private object Convert(JsonElement v, Type type, GameObject root, object current, string where)
        {
            switch (v.ValueKind)
            {
                case JsonValueKind.Null:
                    return type.IsValueType ? Activator.CreateInstance(type) : null;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return System.Convert.ChangeType(v.GetBoolean(), type, CultureInfo.InvariantCulture);
                case JsonValueKind.Number:
                    if (type.IsEnum)
                    {
                        return Enum.ToObject(type, v.GetInt64());
                    }
                    if (type == typeof(LayerMask))
                    {
                        return (LayerMask)v.GetInt32();
                    }
                    return System.Convert.ChangeType(v.GetDouble(), type == typeof(object) ? typeof(double) : type, CultureInfo.InvariantCulture);
                case JsonValueKind.String:
                    string s = v.GetString();
                    if (type.IsEnum)
                    {
                        return Enum.Parse(type, s, true);
                    }
                    if (type == typeof(LayerMask))
                    {
                        return (LayerMask)LayerMask.GetMask(s.Split(','));
                    }
                    return System.Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
                case JsonValueKind.Array:
                    return ConvertArray(v, type, root, where);
                default:
                    return ConvertObject(v, type, root, current, where);
            }
        }

        private object ConvertArray(JsonElement v, Type type, GameObject root, string where)
        {
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Quaternion) || type == typeof(Color))
            {
                var f = new float[4];
                int count = 0;
                foreach (JsonElement e in v.EnumerateArray())
                {
                    f[count++] = e.GetSingle();
                }
                if (type == typeof(Vector2))
                {
                    return new Vector2(f[0], f[1]);
                }
                if (type == typeof(Vector3))
                {
                    return new Vector3(f[0], f[1], f[2]);
                }
                if (type == typeof(Vector4))
                {
                    return new Vector4(f[0], f[1], f[2], f[3]);
                }
                if (type == typeof(Quaternion))
                {
                    return Quaternion.Euler(f[0], f[1], f[2]);
                }
                return new Color(f[0], f[1], f[2], count > 3 ? f[3] : 1f);
            }
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                Array array = Array.CreateInstance(element, v.GetArrayLength());
                int i = 0;
                foreach (JsonElement e in v.EnumerateArray())
                {
                    array.SetValue(Convert(e, element, root, null, where + "[" + i + "]"), i);
                    i++;
                }
                return array;
            }
            if (type.IsGenericType && typeof(IList).IsAssignableFrom(type))
            {
                Type element = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement e in v.EnumerateArray())
                {
                    list.Add(Convert(e, element, root, null, where + "[" + list.Count + "]"));
                }
                return list;
            }
            throw new InvalidDataException(where + ": a list for a member of type " + type.Name);
        }

        private object ConvertObject(JsonElement v, Type type, GameObject root, object current, string where)
        {
            if (v.TryGetProperty("ref", out JsonElement reference))
            {
                return FromGameObject(Resolve(root, reference.GetString(), where), type, where);
            }
            if (v.TryGetProperty("asset", out JsonElement assetPath))
            {
                if (!assets.TryGetValue(assetPath.GetString(), out Object asset))
                {
                    throw new InvalidDataException(where + ": no asset " + assetPath.GetString() + " in the bundle");
                }
                if (type.IsInstanceOfType(asset))
                {
                    return asset;
                }
                if (asset is GameObject prefab)
                {
                    return FromGameObject(prefab, type, where);
                }
                throw new InvalidDataException(where + ": asset " + assetPath.GetString() + " is not a " + type.Name);
            }
            if (v.TryGetProperty("listeners", out JsonElement listeners))
            {
                return AddListeners(listeners, type, root, current, where);
            }
            // A nested serializable class or struct; "type" names a subclass of the member's type.
            Type actual = type;
            if (v.TryGetProperty("type", out JsonElement sub) && sub.ValueKind == JsonValueKind.String)
            {
                Type named = FindType(sub.GetString(), type, null);
                if (named != null)
                {
                    actual = named;
                }
            }
            if (typeof(Object).IsAssignableFrom(actual) || actual.IsAbstract)
            {
                throw new InvalidDataException(where + ": a nested object for a member of type " + type.Name);
            }
            object value = Activator.CreateInstance(actual, true);
            foreach (JsonProperty member in v.EnumerateObject())
            {
                if (member.Name == "type" && actual != type)
                {
                    continue;
                }
                SetMember(value, member.Name, member.Value, root, where);
            }
            return value;
        }

        // { "listeners": [ { "ref": "path", "component": "FloppyReader", "method": "Use" } ] }
        private object AddListeners(JsonElement listeners, Type type, GameObject root, object current, string where)
        {
            bool isDelegate = typeof(Delegate).IsAssignableFrom(type);
            object evt = isDelegate ? current : current ?? Activator.CreateInstance(type, true);
            if (!isDelegate && !(evt is UnityEventBase))
            {
                throw new InvalidDataException(where + ": listeners for a member of type " + type.Name);
            }
            foreach (JsonElement l in listeners.EnumerateArray())
            {
                GameObject go = Resolve(root, l.GetProperty("ref").GetString(), where);
                Type componentType = FindType(l.GetProperty("component").GetString(), typeof(Component), where);
                Component target = go.GetComponent(componentType);
                string method = l.GetProperty("method").GetString();
                if (target == null)
                {
                    throw new InvalidDataException(where + ": no " + componentType.Name + " on " + go.name + " for listener " + method);
                }
                if (!isDelegate)
                {
                    ((UnityEventBase)evt).AddPersistentListener(target, method);
                    continue;
                }
                // A plain delegate member: the method must take the delegate's arguments.
                MethodInfo m = Engine.FindMethod(componentType, method, type.GetMethod("Invoke").GetParameters().Length);
                if (m == null)
                {
                    throw new InvalidDataException(where + ": " + componentType.Name + " has no method " + method + " matching " + type.Name);
                }
                evt = Delegate.Combine((Delegate)evt, Delegate.CreateDelegate(type, target, m));
            }
            return evt;
        }

        private static GameObject Resolve(GameObject root, string path, string where)
        {
            if (root == null)
            {
                throw new InvalidDataException(where + ": a ref outside a prefab");
            }
            if (string.IsNullOrEmpty(path))
            {
                return root;
            }
            Transform found = root.transform.Find(path);
            if (found == null)
            {
                throw new InvalidDataException(where + ": no object " + path + " in the prefab " + root.name);
            }
            return found.gameObject;
        }

        private static object FromGameObject(GameObject go, Type type, string where)
        {
            if (type.IsInstanceOfType(go))
            {
                return go;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                Component c = go.GetComponent(type);
                if (c == null)
                {
                    throw new InvalidDataException(where + ": no " + type.Name + " on " + go.name);
                }
                return c;
            }
            throw new InvalidDataException(where + ": a GameObject for a member of type " + type.Name);
        }

        // A short class name (or full name) among the loaded assemblies, the stand-ins and the plug-in included.
        internal static Type FindType(string name, Type baseType, string where)
        {
            Assembly[] loaded = AppDomain.CurrentDomain.GetAssemblies();
            if (loaded.Length != indexedAssemblies)
            {
                IndexTypes(loaded);
            }
            var found = new List<Type>();
            if (typeIndex.TryGetValue(name, out List<Type> named))
            {
                found.AddRange(named.FindAll(t => baseType.IsAssignableFrom(t)));
            }
            if (found.Count == 1)
            {
                return found[0];
            }
            if (where == null)
            {
                return null;
            }
            throw new InvalidDataException(where + ": " + (found.Count == 0 ? "no" : "more than one") + " type " + name + " deriving from " + baseType.Name);
        }

        private static void IndexTypes(Assembly[] loaded)
        {
            typeIndex.Clear();
            indexedAssemblies = loaded.Length;
            foreach (Assembly asm in loaded)
            {
                Type[] types;
                try
                {
                    types = asm.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (Type t in types)
                {
                    if (t == null || t.IsGenericTypeDefinition)
                    {
                        continue;
                    }
                    foreach (string key in new[] { t.Name, t.FullName })
                    {
                        if (key == null)
                        {
                            continue;
                        }
                        if (!typeIndex.TryGetValue(key, out List<Type> list))
                        {
                            typeIndex[key] = list = new List<Type>();
                        }
                        if (!list.Contains(t))
                        {
                            list.Add(t);
                        }
                    }
                }
            }
        }
    }
}
