// Stand-in for the Unity engine (Transform): only the types and members the project calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = new Quaternion(0, 0, 0, 1);
        internal Vector3 localScl = new Vector3(1, 1, 1);

        protected internal Transform() { }

        public bool hasChanged { get; set; } = true;

        void Changed()
        {
            hasChanged = true;
            foreach (var c in children) c.Changed();
        }

        public Vector3 localPosition { get => localPos; set { localPos = value; Changed(); } }
        public Quaternion localRotation { get => localRot; set { localRot = Normalize(value); Changed(); } }
        public Vector3 localScale { get => localScl; set { localScl = value; Changed(); } }

        public Vector3 position
        {
            get => (object)parentT == null ? localPos : parentT.TransformPoint(localPos);
            set => localPosition = (object)parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => (object)parentT == null ? localRot : Mul(parentT.rotation, localRot);
            set => localRotation = (object)parentT == null ? value : Mul(Inverse(parentT.rotation), value);
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        /// <summary>
        /// Multiplies the local scales component by component up the parent chain and leaves
        /// rotations out, so under a rotated parent with non-uniform scale it can differ from
        /// Unity's lossyScale, which is taken from the world matrix; SetParent with
        /// worldPositionStays divides by this same value to keep the scale.
        /// </summary>
        internal Vector3 lossyScale
        {
            get
            {
                var s = localScl;
                for (var p = parentT; (object)p != null; p = p.parentT) s = new Vector3(s.x * p.localScl.x, s.y * p.localScl.y, s.z * p.localScl.z);
                return s;
            }
        }

        public Vector3 forward => Rotate(rotation, new Vector3(0, 0, 1));
        public Vector3 right => Rotate(rotation, new Vector3(1, 0, 0));
        public Vector3 up => Rotate(rotation, new Vector3(0, 1, 0));

        public Transform parent { get => parentT; set => SetParent(value, true); }

        public Transform root
        {
            get
            {
                var t = this;
                while ((object)t.parentT != null) t = t.parentT;
                return t;
            }
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (ReferenceEquals(newParent, parentT)) return;
            for (var p = newParent; (object)p != null; p = p.parentT)
                if (ReferenceEquals(p, this))
                {
                    Debug.LogError("Cannot make '" + name + "' a child of itself or of one of its children.");
                    return;
                }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if ((object)newParent == null) gameObject.sceneIndex = root.gameObject.sceneIndex;
            if ((object)parentT != null) parentT.children.Remove(this);
            parentT = newParent;
            if ((object)newParent != null) newParent.children.Add(this);
            if (worldPositionStays)
            {
                localRot = (object)newParent == null ? rot : Normalize(Mul(Inverse(newParent.rotation), rot));
                localPos = (object)newParent == null ? pos : newParent.InverseTransformPoint(pos);
                var ps = (object)newParent == null ? new Vector3(1, 1, 1) : newParent.lossyScale;
                localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Changed();
            (this as RectTransform)?.OnParentChanged(worldPositionStays);
            if (wasActive != gameObject.activeInHierarchy) gameObject.PropagateActivation();
        }

        internal void ReplaceWith(Transform replacement)
        {
            replacement.localPos = localPos;
            replacement.localRot = localRot;
            replacement.localScl = localScl;
            replacement.parentT = parentT;
            if ((object)parentT != null) parentT.children[parentT.children.IndexOf(this)] = replacement;
            foreach (var c in children) { c.parentT = replacement; replacement.children.Add(c); }
            children.Clear();
            parentT = null;
            var go = gameObject;
            go.components[go.components.IndexOf(this)] = replacement;
            go.transform = replacement;
            destroyed = true;
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; (object)t != null; t = t.parentT) if (ReferenceEquals(t, parent)) return true;
            return false;
        }

        /// <summary>A direct child by name, or a path of names separated by '/'; inactive children included.</summary>
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform found = null;
                foreach (var c in t.children) if (c.name == part) { found = c; break; }
                if ((object)found == null) return null;
                t = found;
            }
            return t;
        }

        public int GetSiblingIndex() => (object)parentT == null ? RootIndex() : parentT.children.IndexOf(this);

        int RootIndex()
        {
            int i = 0;
            foreach (var go in GameObject.all)
            {
                if (ReferenceEquals(go, gameObject)) return i;
                if ((object)go.transform.parentT == null) i++;
            }
            return 0;
        }

        public void SetSiblingIndex(int index)
        {
            // A root object is left where it is in this stub, unlike Unity, which reorders the
            // root objects of its scene; GetSiblingIndex still counts roots, so calling
            // SetSiblingIndex or SetAsLastSibling on a root changes nothing.
            if ((object)parentT == null) return;
            var list = parentT.children;
            list.Remove(this);
            list.Insert(System.Math.Max(0, System.Math.Min(index, list.Count)), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Vector3 TransformPoint(Vector3 p)
        {
            var scaled = new Vector3(p.x * localScl.x, p.y * localScl.y, p.z * localScl.z);
            var r = Rotate(localRot, scaled);
            var inParent = new Vector3(r.x + localPos.x, r.y + localPos.y, r.z + localPos.z);
            return (object)parentT == null ? inParent : parentT.TransformPoint(inParent);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = (object)parentT == null ? p : parentT.InverseTransformPoint(p);
            var r = Rotate(Inverse(localRot), new Vector3(q.x - localPos.x, q.y - localPos.y, q.z - localPos.z));
            return new Vector3(Div(r.x, localScl.x), Div(r.y, localScl.y), Div(r.z, localScl.z));
        }

        public Vector3 TransformDirection(Vector3 direction) => Rotate(rotation, direction);

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var o = TransformPoint(new Vector3(0, 0, 0));
                var x = TransformPoint(new Vector3(1, 0, 0));
                var y = TransformPoint(new Vector3(0, 1, 0));
                var z = TransformPoint(new Vector3(0, 0, 1));
                var m = new Matrix4x4();
                m.m00 = x.x - o.x; m.m10 = x.y - o.y; m.m20 = x.z - o.z;
                m.m01 = y.x - o.x; m.m11 = y.y - o.y; m.m21 = y.z - o.z;
                m.m02 = z.x - o.x; m.m12 = z.y - o.y; m.m22 = z.z - o.z;
                m.m03 = o.x; m.m13 = o.y; m.m23 = o.z; m.m33 = 1;
                return m;
            }
        }

        /// <summary>Rotates by Euler angles (degrees) about the local axes.</summary>
        public void Rotate(Vector3 eulers) => localRotation = Mul(localRot, Quaternion.Euler(eulers));

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = AngleAxis(angle, axis);
            var pos = position;
            var d = Rotate(q, new Vector3(pos.x - point.x, pos.y - point.y, pos.z - point.z));
            position = new Vector3(point.x + d.x, point.y + d.y, point.z + d.z);
            rotation = Mul(q, rotation);
        }

        /// <summary>Enumerates the children by index, as Unity does (a child moved away during the loop shifts the others).</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        // Quaternion and vector helpers of the TRS math.
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        internal static Quaternion Mul(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        internal static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n == 0) return new Quaternion(0, 0, 0, 1);
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        static Quaternion Normalize(Quaternion q)
        {
            float n = (float)System.Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return n < 1e-12f ? new Quaternion(0, 0, 0, 1) : new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }

        internal static Vector3 Rotate(Quaternion q, Vector3 v)
        {
            // v + 2w(u x v) + 2u x (u x v), u = (x, y, z)
            float tx = 2 * (q.y * v.z - q.z * v.y), ty = 2 * (q.z * v.x - q.x * v.z), tz = 2 * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        static Quaternion AngleAxis(float degrees, Vector3 axis)
        {
            float len = (float)System.Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            if (len < 1e-12f) return new Quaternion(0, 0, 0, 1);
            double half = degrees * System.Math.PI / 360.0;
            float s = (float)System.Math.Sin(half) / len;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)System.Math.Cos(half));
        }
    }
}
