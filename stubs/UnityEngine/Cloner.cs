// Stand-in for Unity's Instantiate (engine not rebuilt): copies a GameObject tree and the serialized fields of its
// components (public or [SerializeField]), with references inside the tree pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class Cloner
	{
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			var go = original as GameObject ?? (original as Component)?.gameObject;
			// Unity's Instantiate also copies an asset that is neither a GameObject nor a
			// Component, such as a Material or a ScriptableObject; this stub gives back the
			// original object itself.
			if (go == null) return original;
			var map = new Dictionary<Object, Object>();
			GameObject copy = null;
			Host.Build(() =>
			{
				copy = CopyTree(go, null, map);
				copy.name = go.name + "(Clone)";
				if (position.HasValue) copy.transform.position = position.Value;
				if (rotation.HasValue) copy.transform.rotation = rotation.Value;
				foreach (var pair in map)
					if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
			});
			Object result;
			return map.TryGetValue(original, out result) ? result : copy;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			var dst = new GameObject(src.name);
			map[src] = dst;
			map[src.transform] = dst.transform;
			dst.tag = src.tag; dst.layer = src.layer;
			if (!src.activeSelf) dst.SetActive(false);
			if (parent != null) dst.transform.SetParent(parent, false);
			dst.transform.localPosition = src.transform.localPosition;
			dst.transform.localRotation = src.transform.localRotation;
			dst.transform.localScale = src.transform.localScale;
			foreach (var c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType());
				n.go = dst;
				map[c] = n;
			}
			foreach (var c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				dst.components.Add((Component)map[c]);
			}
			foreach (var child in src.transform.children.ToArray()) CopyTree(child.gameObject, dst.transform, map);
			return dst;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			if (src is Behaviour) ((Behaviour)dst).enabled = ((Behaviour)src).enabled;
			foreach (var f in Fields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
			var comp = dst as Component;
			if (comp != null) Host.Added(comp);
		}

		// As Unity's serializer leaves them: serialized arrays and lists empty, serializable classes made, never null.
		internal static void FillDefaults(object o, int depth)
		{
			foreach (var f in Fields(o.GetType()))
			{
				if (f.GetValue(o) != null) continue;
				var t = f.FieldType;
				object v = null;
				if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
				else if (depth < 7 && t.IsClass && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && t.IsSerializable)
				{
					v = t.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(t) : RuntimeHelpers.GetUninitializedObject(t);
					FillDefaults(v, depth + 1);
				}
				if (v != null) f.SetValue(o, v);
			}
		}

		// Engine types keep all their state; scripts keep public and [SerializeField] fields, as Unity serializes them.
		static Type[] stop = { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };
		static Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
		static FieldInfo[] Fields(Type type)
		{
			FieldInfo[] fs;
			if (fieldCache.TryGetValue(type, out fs)) return fs;
			var list = new List<FieldInfo>();
			for (var t = type; t != null && !stop.Contains(t); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && Serializable(f.FieldType)
						&& (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || (t.Namespace ?? "").StartsWith("UnityEngine")))
						list.Add(f);
			return fieldCache[type] = list.ToArray();
		}

		static bool Serializable(Type t)
		{
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsValueType
				|| (t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface && !t.IsGenericType);
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v.GetType().IsValueType) return v;
			var o = v as Object;
			if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
			// Values nested deeper than 7 levels become null in the copy, where Unity copies down
			// to its serialization depth limit of 10.
			if (depth > 7) return null;
			var arr = v as Array;
			if (arr != null)
			{
				var n = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) n.SetValue(CopyValue(arr.GetValue(i), map, depth + 1), i);
				return n;
			}
			var list = v as IList;
			if (list != null && v.GetType().IsGenericType)
			{
				var n = (IList)Activator.CreateInstance(v.GetType());
				foreach (var item in list) n.Add(CopyValue(item, map, depth + 1));
				return n;
			}
			var type = v.GetType();
			var copy = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
			foreach (var f in Fields(type)) f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
			return copy;
		}
	}
}
