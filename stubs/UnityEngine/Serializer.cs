// Stand-in for Unity's serializer: which fields it keeps, how Instantiate copies them, how an asset's JSON fills them,
// and the defaults that it gives to serialized fields left empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    internal static class Serializer
    {
        static readonly Assembly _engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        internal static object New(Type type) =>
            type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);

        internal static FieldInfo[] Fields(Type type)
        {
            if (_fields.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(IsSerialized));
            return _fields[type] = list.ToArray();
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            if (f.DeclaringType.Assembly == _engine) return true;
            return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType);
        }

        static bool IsSerializable(Type t)
        {
            // Nested collections pass this check, because int[][] is judged by int[], which
            // passes. Unity skips fields that hold an array or list of arrays or lists.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsInterface || t.IsAbstract) return false;
            return t.IsSerializable || t.Assembly == _engine && t.IsValueType;
        }

        static bool IsPlainData(Type t) => !typeof(Object).IsAssignableFrom(t) && !t.IsPrimitive && !t.IsEnum && t != typeof(string);

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(target.GetType())) f.SetValue(target, Copy(f.GetValue(source), map, depth));
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(Copy(array.GetValue(i), map, depth), i);
                    return newArray;
                case IDictionary dictionary:
                    var newDictionary = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry e in dictionary) newDictionary[e.Key] = Copy(e.Value, map, depth);
                    return newDictionary;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Copy(item, map, depth));
                    return newList;
            }
            var type = value.GetType();
            if (type.IsValueType || depth > 8 || !(type.IsSerializable || type.Assembly == _engine)) return value;
            var copy = New(type);
            CopyFields(value, copy, map, depth + 1);
            return copy;
        }

        // Plain data first, then references to other assets (whose loading may read this one).
        internal static void Fill(object target, JObject json)
        {
            foreach (var f in Fields(target.GetType()).OrderBy(f => typeof(Object).IsAssignableFrom(f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType)))
                if (json.TryGetValue(f.Name, out var token)) f.SetValue(target, Convert(token, f.FieldType));
            Normalize(target);
        }

        static object Convert(JToken token, Type type)
        {
            if (token.Type == JTokenType.Null) return null;
            if (token.Type == JTokenType.String && type != typeof(string))
            {
                var implicitFromString = type.GetMethods(BindingFlags.Static | BindingFlags.Public)
                    .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType == typeof(string));
                if (implicitFromString != null) return implicitFromString.Invoke(null, new object[] { (string)token });
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                var path = (string)token;
                if (!typeof(Component).IsAssignableFrom(type)) return Resources.Load(path, type);
                return (Resources.Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type);
            }
            if (type.IsEnum) return token.Type == JTokenType.String ? Enum.Parse(type, (string)token) : Enum.ToObject(type, (int)token);
            if (type.IsPrimitive || type == typeof(string)) return token.ToObject(type);
            if (type.IsArray)
            {
                var items = ((JArray)token).Select(t => Convert(t, type.GetElementType())).ToArray();
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                Array.Copy(items, array, items.Length);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var t in (JArray)token) list.Add(Convert(t, type.GetGenericArguments()[0]));
                return list;
            }
            if (token is JObject json)
            {
                var value = New(type);
                Fill(value, json);
                return value;
            }
            return token.ToObject(type);
        }

        // Unity never leaves a serialized array, list, string or plain serializable class empty.
        internal static void Normalize(object target, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in Fields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == _engine) continue;
                var type = f.FieldType;
                var value = f.GetValue(target);
                if (value == null)
                {
                    if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                    else if (type == typeof(string)) value = "";
                    else if (IsPlainData(type)) value = New(type);
                    else continue;
                    f.SetValue(target, value);
                }
                if (value is IEnumerable items && !(value is string))
                {
                    foreach (var item in items)
                        if (item != null && IsPlainData(item.GetType()) && !item.GetType().IsValueType) Normalize(item, depth + 1);
                }
                else if (IsPlainData(type) && !type.IsValueType) Normalize(value, depth + 1);
            }
        }
    }
}
