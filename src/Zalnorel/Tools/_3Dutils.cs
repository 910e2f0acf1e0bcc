/*
 * 3D helpers for dragging objects with the mouse.
 */
using UnityEngine;

namespace Zalnorel.Tools
{
    public static class _3Dutils
    {
        /// <summary>
        /// Where worldPos goes when the mouse moves by screenDelta pixels: the point is projected
        /// on the screen of the camera that renders the given layer, shifted by the delta and cast
        /// back onto the horizontal plane through worldPos. The point stays where it is when that
        /// plane is not in front of the camera along the new ray (behind it, edge-on, or beyond the
        /// far clip plane).
        /// </summary>
        public static Vector3 ScreenMoveTo3dMove(Vector2 screenDelta, Vector3 worldPos, int layer)
        {
            Camera cam = GetCameraForLayer(layer);
            if (cam == null)
            {
                return worldPos;
            }

            Vector3 screenPos = cam.WorldToScreenPoint(worldPos);
            if (screenPos.z <= 0f)
            {
                return worldPos;
            }

            Ray ray = cam.ScreenPointToRay(new Vector3(screenPos.x + screenDelta.x, screenPos.y + screenDelta.y, 0f));
            if (Mathf.Abs(ray.direction.y) < 1e-6f)
            {
                return worldPos;
            }

            float distance = (worldPos.y - ray.origin.y) / ray.direction.y;
            if (distance <= 0f || distance > cam.farClipPlane)
            {
                return worldPos;
            }

            Vector3 moved = ray.origin + ray.direction * distance;
            moved.y = worldPos.y;
            return moved;
        }

        static Camera GetCameraForLayer(int layer)
        {
            Camera main = Camera.main;
            if (main != null && (main.cullingMask & (1 << layer)) != 0)
            {
                return main;
            }
            foreach (Camera cam in Object.FindObjectsOfType<Camera>())
            {
                if (cam.enabled && (cam.cullingMask & (1 << layer)) != 0)
                {
                    return cam;
                }
            }
            return main;
        }
    }
}
