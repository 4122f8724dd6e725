// Stand-in for Unity's serialization-based copying: Instantiate's deep copy, and the blank objects a scene gives its unassigned references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                ScriptableObject copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                // For a ScriptableObject this copies every field except readonly and
                // [NonSerialized] ones of script types, private unserialized fields included,
                // whereas Unity's Instantiate copies only serialized fields.
                CopyFields(so, copy, new Dictionary<Object, Object>(), true);
                copy.name = so.name + "(Clone)";
                return (T)(object)copy;
            }
            if (original is GameObject || original is Component)
            {
                GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
                Dictionary<Object, Object> map = new Dictionary<Object, Object>();
                Engine.loading++;
                GameObject clone;
                try
                {
                    clone = CloneHierarchy(source, map);
                    foreach (KeyValuePair<Object, Object> pair in map.ToList())
                    {
                        if (pair.Key is Component c && c is not Transform) CopyFields(c, (Component)pair.Value, map, c.GetType().Assembly == EngineAssembly);
                    }
                    clone.name = source.name + "(Clone)";
                    if (parent != null) clone.transform.SetParent(parent, false);
                }
                finally
                {
                    Engine.loading--;
                }
                if (clone.activeInHierarchy) Engine.AwakenAll(new[] { clone });
                return original is GameObject ? (T)(object)clone : (T)map[original];
            }
            Object asset = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, asset, new Dictionary<Object, Object>(), true);
            asset.name = original.name + "(Clone)";
            return (T)asset;
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            Engine.RemoveRoot(go);
            Engine.AddRoot(go);
            go.SetActive(source.activeSelf);
            go.tag = source.tag;
            map[source] = go;
            map[source.transform] = go.transform;
            CopyTransform(source.transform, go.transform);
            foreach (Component c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                Component copy = go.AddComponent(c.GetType());
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneHierarchy(child.gameObject, map);
                Engine.RemoveRoot(childClone);
                childClone.transform.AttachClone(go.transform);
                go.transform.children.Add(childClone.transform);
            }
            return go;
        }

        private static void CopyTransform(Transform from, Transform to)
        {
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            if (from is RectTransform a && to is RectTransform b)
            {
                b.anchorMin = a.anchorMin;
                b.anchorMax = a.anchorMax;
                b.pivot = a.pivot;
                b.sizeDelta = a.sizeDelta;
                b.anchoredPosition3D = a.anchoredPosition3D;
            }
            else
            {
                to.localPosition = from.localPosition;
            }
        }

        /// <summary>Copies the serialized state: every field of an engine type, the public and [SerializeField] fields of a script.</summary>
        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map, bool allFields)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && t.Assembly != EngineAssembly) continue;
                    if (!allFields && t.Assembly != EngineAssembly && (!IsSerialized(f) || !Serializable(f.FieldType))) continue;
                    if (f.IsInitOnly && f.FieldType.IsValueType) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        private static bool Serializable(Type type)
        {
            if (type.IsArray) return Serializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(type.GetGenericArguments()[0]);
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || type.Assembly == EngineAssembly
                || type.IsDefined(typeof(SerializableAttribute), false) && type.Namespace?.StartsWith("System") != true && !typeof(Delegate).IsAssignableFrom(type);
        }

        internal static bool IsSerialized(FieldInfo f) => !f.IsStatic && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                case Delegate _:
                    return value;
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type.Assembly == EngineAssembly && type.IsValueType) return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(CopyValue(item, map));
                return list;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Namespace?.StartsWith("System") != true || type.Assembly == EngineAssembly && !type.IsValueType)
            {
                object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                CopyFields(value, copy, map, true);
                return copy;
            }
            return value;
        }

        /// <summary>As a scene deserializes: unassigned references get a blank object, collections and strings are never null.</summary>
        internal static void FillUnassigned(Component c, int depth)
        {
            for (Type t = c.GetType(); t != null && t.Assembly != EngineAssembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(FieldFlags))
                {
                    if (!IsSerialized(f) || f.IsInitOnly) continue;
                    object value = f.GetValue(c);
                    Type ft = f.FieldType;
                    if (typeof(Object).IsAssignableFrom(ft))
                    {
                        // Unity leaves an unassigned object reference, or a null element of an
                        // object array or list, as null. Here such a slot gets a new blank
                        // instead: a component on a new child GameObject of the owner with a
                        // RectTransform, a bare GameObject, or a new asset.
                        if (value as Object == null) f.SetValue(c, Blank(ft, c, f.Name, depth));
                    }
                    else if (ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType()))
                    {
                        Array array = value as Array ?? Array.CreateInstance(ft.GetElementType(), 0);
                        for (int i = 0; i < array.Length; i++)
                        {
                            if (array.GetValue(i) as Object == null) array.SetValue(Blank(ft.GetElementType(), c, f.Name + i, depth), i);
                        }
                        f.SetValue(c, array);
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(ft.GetGenericArguments()[0]))
                    {
                        IList list = value as IList ?? (IList)Activator.CreateInstance(ft);
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i] as Object == null) list[i] = Blank(ft.GetGenericArguments()[0], c, f.Name + i, depth);
                        }
                        f.SetValue(c, list);
                    }
                    else if (value == null && ft == typeof(string))
                    {
                        f.SetValue(c, "");
                    }
                    else if (value == null && ft.IsArray)
                    {
                        f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    }
                    else if (value == null && ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        f.SetValue(c, Activator.CreateInstance(ft));
                    }
                    else if (value == null && ft.IsClass && ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null && !typeof(Delegate).IsAssignableFrom(ft))
                    {
                        f.SetValue(c, Activator.CreateInstance(ft));
                    }
                }
            }
        }

        private static Object Blank(Type type, Component owner, string name, int depth)
        {
            // An abstract field type is replaced by the first concrete type from its assembly that
            // fits, or by Transform if none does; Unity creates no such objects.
            if (type.IsAbstract) type = type.Assembly.GetTypes().FirstOrDefault(t => type.IsAssignableFrom(t) && !t.IsAbstract) ?? typeof(Transform);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(name, typeof(RectTransform));
                go.transform.SetParent(owner.transform, false);
                if (type == typeof(GameObject)) return go;
                Component c = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) ? typeof(Transform) : type);
                // Filling of a blank's own unassigned references stops once depth reaches 2.
                if (depth < 2) FillUnassigned(c, depth + 1);
                return c;
            }
            Object asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }
}
