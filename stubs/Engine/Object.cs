// Stand-in for the Unity engine: Object (name, null once destroyed, Instantiate, Destroy, Find*)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] private string objectName;
        [NonSerialized] internal bool destroyed;

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return objectName;
        }

        internal virtual void SetName(string value)
        {
            objectName = value;
        }

        public override string ToString()
        {
            return name + " (" + GetType().Name + ")";
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other) || (other == null && !this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a;
            bool bNull = !b;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        // Instantiate

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)CloneObject(original, null, false, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)CloneObject(original, parent, false, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)CloneObject(original, null, true, Tuple.Create(position, rotation));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)CloneObject(original, parent, true, Tuple.Create(position, rotation));
        }

        private static Object CloneObject(Object original, Transform parent, bool worldStays, Tuple<Vector3, Quaternion> pose)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                var plain = new Dictionary<object, object> { { original, copy } };
                CloneFields(original, copy, plain);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>();
            GameObject clone = CloneHierarchy(source, map);
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component c && c.GetType() != typeof(Transform))
                {
                    CloneFields(c, pair.Value, map);
                }
            }
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            if (parent != null)
            {
                t.SetParent(parent, worldStays);
            }
            else if (pose == null)
            {
                pose = Tuple.Create(source.transform.position, source.transform.rotation);
            }
            if (pose != null)
            {
                t.position = pose.Item1;
                t.rotation = pose.Item2;
            }
            Engine.MakeLive(clone);
            return original is GameObject ? clone : (Object)map[original];
        }

        private static GameObject CloneHierarchy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, true);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeSelfValue = src.activeSelfValue;
            map[src] = go;
            Transform st = src.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform)
                {
                    if (c.GetType() != typeof(Transform))
                    {
                        go.AddComponentInternal(c.GetType());
                    }
                    map[c] = go.transform;
                    continue;
                }
                Component copy = go.AddComponentInternal(c.GetType());
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).enabledValue = b.enabledValue;
                }
                map[c] = copy;
            }
            Transform t = go.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            foreach (Transform child in st.children.ToArray())
            {
                GameObject cc = CloneHierarchy(child.gameObject, map);
                cc.transform.SetParent(t, false);
            }
            return go;
        }

        // Copies the serialized state of src into dst (same type): Unity objects inside `map` are
        // pointed at their copies, others (assets) kept; arrays, lists and [Serializable] classes are
        // copied; delegates re-target mapped objects. [NonSerialized] fields are skipped.
        internal static void CloneFields(object src, object dst, Dictionary<object, object> map)
        {
            // Unity copies only the fields it serializes (public or marked SerializeField, of
            // supported types), but this also copies private fields without that mark and delegate
            // fields.
            for (Type type = src.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    object value = f.GetValue(src);
                    if (TryCloneValue(value, map, out object copy))
                    {
                        f.SetValue(dst, copy);
                    }
                }
            }
        }

        internal static bool TryCloneValue(object value, Dictionary<object, object> map, out object copy)
        {
            copy = value;
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
            {
                return true;
            }
            if (value is Object o)
            {
                if (map.TryGetValue(o, out object mapped))
                {
                    copy = mapped;
                }
                return true;
            }
            if (value is Delegate d)
            {
                Delegate result = null;
                foreach (Delegate part in d.GetInvocationList())
                {
                    object target = part.Target;
                    if (target != null && map.TryGetValue(target, out object mt))
                    {
                        result = Delegate.Combine(result, Delegate.CreateDelegate(part.GetType(), mt, part.Method));
                    }
                    else
                    {
                        result = Delegate.Combine(result, part);
                    }
                }
                copy = result;
                return true;
            }
            Type vt = value.GetType();
            if (vt.IsArray)
            {
                var src = (Array)value;
                Array arr = Array.CreateInstance(vt.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    if (TryCloneValue(src.GetValue(i), map, out object e))
                    {
                        arr.SetValue(e, i);
                    }
                }
                copy = arr;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value)
                {
                    TryCloneValue(item, map, out object e);
                    list.Add(e);
                }
                copy = list;
                return true;
            }
            if (vt.IsValueType)
            {
                return true;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && !(vt.Namespace ?? "").StartsWith("System"))
            {
                if (map.TryGetValue(value, out object seen))
                {
                    copy = seen;
                    return true;
                }
                object inst = Activator.CreateInstance(vt, true);
                map[value] = inst;
                CloneFields(value, inst, map);
                copy = inst;
                return true;
            }
            return false;
        }

        // Destroy

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!obj)
            {
                return;
            }
            Engine.ScheduleDestroy(obj, t);
        }

        /// <summary>
        /// Unity applies this only to a root object, or a component on one, and warns otherwise,
        /// while this stub marks the root of the given object's hierarchy instead.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.dontDestroyOnLoad = true;
            }
        }

        // Find

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = FindObjectsOfType(typeof(T));
            var result = new T[found.Length];
            Array.Copy(found, result, found.Length);
            return result;
        }

        private static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        private static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    result.Add(go);
                }
                foreach (Component c in go.components)
                {
                    if (type.IsInstanceOfType(c))
                    {
                        result.Add(c);
                    }
                }
            }
            return result.ToArray();
        }
    }
}
