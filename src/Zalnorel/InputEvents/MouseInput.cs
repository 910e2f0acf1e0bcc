using UnityEngine;

namespace Zalnorel.InputEvents
{
    /// <summary>
    /// The scene's mouse input switch: whether dragging with the mouse may move the scene and its
    /// objects. The tutorial turns it off while the user must use a slider instead.
    /// </summary>
    public class MouseInput : MonoBehaviour
    {
        private static MouseInput _instance;

        private bool _mouseDragEnabled = true;

        /// <summary>True while mouse drags may act on the scene; the scene interaction reads it.</summary>
        public bool IsMouseDragEnabled => _mouseDragEnabled;

        public static MouseInput GetInstance()
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<MouseInput>();
                if (_instance == null)
                    _instance = new GameObject(nameof(MouseInput)).AddComponent<MouseInput>();
            }
            return _instance;
        }

        public void SetMouseDragState(bool enabled)
        {
            _mouseDragEnabled = enabled;
        }
    }
}
