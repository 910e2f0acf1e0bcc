// Stand-in for the Unity engine (Object.Instantiate): only the types and members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public partial class Object
    {
        public static Object Instantiate(Object original) => Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

        static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if ((object)sourceGo == null)
            {
                // This is a shallow copy, so reference fields such as arrays and lists are shared
                // with the original, whereas Unity's Instantiate of a ScriptableObject gives the
                // copy its own serialized data.
                var copy = (Object)original.MemberwiseClone();
                copy.instanceId = ++nextInstanceId;
                copy.objectName = original.objectName + "(Clone)";
                TrackLoose(copy);
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            var root = CloneTree(sourceGo, map);
            root.name = sourceGo.name + "(Clone)";
            var src = sourceGo.transform;
            var t = root.transform;
            foreach (var pair in map)
                if (pair.Key is Component sc) CopyFields(sc, (Component)pair.Value, map);

            if ((object)parent != null && parent.destroyed) parent = null;
            if (position.HasValue)
            {
                t.SetParent(parent, false);
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if ((object)parent == null || worldSpace)
            {
                t.SetParent(parent, false);
                // Only position and rotation are carried into world space and the local scale is
                // kept as is, whereas Unity adjusts the local scale to keep the world scale under
                // the new parent.
                t.position = src.position;
                t.rotation = src.rotation;
            }
            else t.SetParent(parent, false);

            // The clone was built inactive so that Awake sees the copied fields: wake it now.
            if (sourceGo.activeSelfFlag) root.SetActive(true);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.activeSelfFlag = false; // no Awake while the hierarchy is being copied
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            var st = source.transform;
            if (st.GetType() != typeof(Transform)) go.AddComponent(st.GetType());
            var t = go.transform;
            t.localPos = st.localPos;
            t.localRot = st.localRot;
            t.localScl = st.localScl;
            map[st] = t;
            var used = new HashSet<Component> { t };
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                // A component that AddComponent already added as required by another one is used as is.
                Component copy = null;
                foreach (var e in go.components) if (e.GetType() == c.GetType() && !used.Contains(e)) { copy = e; break; }
                copy = copy ?? go.AddComponent(c.GetType());
                used.Add(copy);
                if (copy is Behaviour b) b.enabledFlag = ((Behaviour)c).enabledFlag;
                map[c] = copy;
            }
            foreach (var child in st.children)
            {
                var cc = CloneTree(child.gameObject, map);
                cc.activeSelfFlag = child.gameObject.activeSelfFlag; // under the inactive clone root: no message yet
                cc.transform.parentT = t;
                t.children.Add(cc.transform);
            }
            return go;
        }

        static readonly Assembly engineAssembly = typeof(Object).Assembly;
        const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>Copies the serialized fields of a component: public and [SerializeField] ones of the project's
        /// classes, all fields of the engine's own classes; references into the cloned hierarchy go to the clones.</summary>
        static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
            => CopyFieldsOf(source, target, source.GetType(), map, 0);

        static void CopyFieldsOf(object source, object target, Type type, Dictionary<Object, Object> map, int depth)
        {
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                 && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
            {
                bool engine = t.Assembly == engineAssembly;
                foreach (var f in t.GetFields(DeclaredFields))
                {
                    if (f.IsLiteral || f.IsNotSerialized || (f.IsInitOnly && !engine)) continue;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    if (CopyValue(f.GetValue(source), f.FieldType, map, depth, out var value)) f.SetValue(target, value);
                }
            }
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract || t.IsPointer || t == typeof(object)) return false;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.Assembly == engineAssembly || t.IsSerializable;
        }

        static bool CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = null;
            if (depth > 10 || !Serializable(type)) return false;
            if (typeof(Object).IsAssignableFrom(type))
            {
                result = value is Object o && map.TryGetValue(o, out var clone) ? clone : value;
                return true;
            }
            // A null string or [Serializable] class value stays null in the copy, whereas Unity's
            // serialization gives the clone "" or a new instance for such fields.
            if (value == null || type.IsValueType || value is string)
            {
                result = value;
                return true;
            }
            if (IsUnityEvent(value.GetType()))
            {
                // Listeners are added by code at run time and are not part of the copy.
                result = NewInstance(value.GetType());
                return true;
            }
            if (type.IsArray)
            {
                var et = type.GetElementType();
                var from = (Array)value;
                var array = Array.CreateInstance(et, from.Length);
                for (int i = 0; i < from.Length; i++)
                {
                    if (!CopyValue(from.GetValue(i), et, map, depth + 1, out var v)) return false;
                    array.SetValue(v, i);
                }
                result = array;
                return true;
            }
            if (value is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var et = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list)
                {
                    if (!CopyValue(item, et, map, depth + 1, out var v)) return false;
                    copy.Add(v);
                }
                result = copy;
                return true;
            }
            var rt = value.GetType();
            // The copy takes the value's runtime type, whereas Unity's serialization without
            // [SerializeReference] rebuilds the field's declared type and drops the fields of a
            // derived class.
            var obj = NewInstance(rt);
            CopyFieldsOf(value, obj, rt, map, depth + 1);
            result = obj;
            return true;
        }

        /// <summary>As Unity's serialization does for a new component: null serialized fields of the project's
        /// classes get their empty value (string "", empty list or array, a new event or [Serializable] object).</summary>
        internal static void FillSerializedFields(object target, Type type, int depth)
        {
            for (var t = type; depth < 7 && t != null && t.Assembly != engineAssembly && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(DeclaredFields))
                {
                    if (f.IsLiteral || f.IsInitOnly || f.IsNotSerialized || f.GetValue(target) != null) continue;
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || !Serializable(f.FieldType)) continue;
                    var ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (typeof(Object).IsAssignableFrom(ft) || ft.IsValueType) continue;
                    else
                    {
                        var value = NewInstance(ft);
                        if (!IsUnityEvent(ft) && !(value is IList)) FillSerializedFields(value, ft, depth + 1);
                        f.SetValue(target, value);
                    }
                }
        }

        static bool IsUnityEvent(Type t)
        {
            for (; t != null; t = t.BaseType) if (t.Namespace == "UnityEngine.Events") return true;
            return false;
        }

        static object NewInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return FormatterServices.GetUninitializedObject(t); }
        }
    }
}
