// Stand-in for the Unity engine (cameras): only the types and members the project calls.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A camera renders nothing, but its projection is real: it looks along its transform's forward (+z),
    /// perspective from fieldOfView (vertical, degrees) or orthographic from orthographicSize (half height).
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>The first enabled camera, in an active GameObject, tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>())
                    if (c.enabled && c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        /// <summary>The camera that is rendering now (set during Render), else null.</summary>
        public static Camera current { get; private set; }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }

        /// <summary>The viewport in normalized coordinates of the target (screen or render texture).</summary>
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        float TargetWidth => targetTexture != null ? targetTexture.width : Screen.width;
        float TargetHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public Rect pixelRect
        {
            get => new Rect(rect.x * TargetWidth, rect.y * TargetHeight, rect.width * TargetWidth, rect.height * TargetHeight);
            set => rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
        }

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        float? aspectSet;
        /// <summary>Width over height of the viewport, unless set.</summary>
        public float aspect
        {
            get => aspectSet ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => aspectSet = value;
        }

        /// <summary>Nothing is drawn: the target texture is cleared to the background colour.</summary>
        public void Render()
        {
            var prev = current;
            current = this;
            try
            {
                if (targetTexture != null) targetTexture.Fill(Texture2D.To32(backgroundColor));
            }
            finally { current = prev; }
        }

        // Half extents of the view at depth z (camera space).
        void HalfExtents(float z, out float hw, out float hh)
        {
            hh = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            hw = hh * aspect;
        }

        Vector3 ToCamera(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
        Vector3 ToWorld(Vector3 local) => transform.position + transform.rotation * local;

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = ToCamera(position);
            HalfExtents(v.z, out float hw, out float hh);
            var pr = pixelRect;
            return new Vector3(pr.x + (v.x / hw + 1f) * 0.5f * pr.width, pr.y + (v.y / hh + 1f) * 0.5f * pr.height, v.z);
        }

        /// <summary>The world point at the given screen position and at depth z in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var pr = pixelRect;
            float nx = (position.x - pr.x) / pr.width * 2f - 1f, ny = (position.y - pr.y) / pr.height * 2f - 1f;
            HalfExtents(position.z, out float hw, out float hh);
            return ToWorld(new Vector3(nx * hw, ny * hh, position.z));
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var pr = pixelRect;
            return new Vector3((position.x - pr.x) / pr.width, (position.y - pr.y) / pr.height, position.z);
        }

        /// <summary>A ray from the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            var origin = ScreenToWorldPoint(new Vector3(pos.x, pos.y, nearClipPlane));
            var dir = orthographic ? transform.rotation * Vector3.forward : (origin - transform.position).normalized;
            return new Ray(origin, dir);
        }
    }
}
