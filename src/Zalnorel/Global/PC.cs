/*
 * Static registry of the montage scene's live objects: each component stores itself here when it
 * wakes (ObjInstanciation, UndoRedo, MemoryController, GUIMenu, the designer UIs...), the others
 * reach it through PC.x. Also holds the shaders loaded by ObjInstanciation, the pointer input
 * helper In, and the state flags shared by the montage (licence days left, pool being designed,
 * asset bundle open).
 * The same class is reached as Zalnorel.Global.PC, Global.PC (files that only have `using
 * Zalnorel;`) and PC (files with `using static Zalnorel.Global.PC;` only): the two classes at the
 * end of this file add no member, they only give the registry those names.
 */
using RentaRa.Managers;
using UnityEngine;

namespace Zalnorel.Global
{
    public class PC
    {
        protected PC() { }

        /// <summary>Appended to the error logs of a missing scene reference.</summary>
        public const string MISSING_REF = " : missing reference (check the scene)";

        // Scene objects, each set by the component itself when it wakes.
        public static ObjInteraction objObjInteraction;
        public static SceneControl objSceneControl;
        public static MontageController objMontage;
        public static LightConfiguration objLightConfiguration;
        public static GUIMenu objGUIMenu;
        public static GUIMenuMain objGUIMenuMain;
        public static GUISubTools objGUISubTools;
        public static Mode2D objMode2d;
        public static UndoRedo objUndoRedo;
        public static MemoryController objMemoryController;
        public static ObjInstanciation objObjInstanciation;
        public static StartMontageManager startMontageManager;
        public static SurfaceDesignerUI ObjSurfaceDesignerUI;
        public static NewPergolaDesignerUI ObjNewPergolaDesignerUi;
        public static NewShelterDesignerUI ObjNewShelterDesignerUi;

        /// <summary>Same registration as ObjNewPergolaDesignerUi (both spellings are used).</summary>
        public static NewPergolaDesignerUI ObjNewPergolarDesignerUi
        {
            get => ObjNewPergolaDesignerUi;
            set => ObjNewPergolaDesignerUi = value;
        }

        /// <summary>Pointer input of the montage (mouse on desktop).</summary>
        public static readonly PCInput In = new PCInput();

        /// <summary>Days left on the licence; negative while no licence was granted.</summary>
        public static int LicenceDateRestDays = -1;

        /// <summary>True while the pool designer is open (see PoolDesignerUI.OnPoolDesign).</summary>
        public static bool DesigningPool;

        /// <summary>True while a designer keeps a library asset bundle loaded.</summary>
        public static bool isAssetBundleOpened;

        // Shaders, loaded from Resources by ObjInstanciation.Awake when still null.
        public static Shader ShaderStarLight;
        public static Shader ShaderMultiply;
        public static Shader ShaderFullMaterial;
        public static Shader ShaderFullMaterialOpacity;
        public static Shader ShaderGlassFX;
        public static Shader ShaderAnimatedVegetation;
        public static Shader ShaderTransparentReflective;
        public static Shader ShaderWaterP;
        public static Shader AmplifyFullMetallShader;
        public static Shader AmplifyPlantShader;
        public static Shader AmplifyGlassShader;
        public static Shader AmplifyReflectionShader;
        public static Shader StandartShader;
        public static Shader StandartSpecular;
        public static Shader CustomMultiply;
    }

    /// <summary>
    /// Pointer helper behind PC.In: button 1 is the left mouse button, button 2 the right one.
    /// Positions are in screen pixels, y up (GetCursorPos) or y down as IMGUI rects are
    /// (GetCursorPosInvY, CursorOnUI).
    /// </summary>
    public class PCInput
    {
        /// <summary>Wheel zoom step per notch, as Unity's "Mouse ScrollWheel" axis (0.1).</summary>
        private const float ZoomPerNotch = 0.1f;
        /// <summary>Screen pixels of right-button drag that make one unit of deltaHeight / deltaRotation.</summary>
        private const float DragPixelsPerUnit = 100f;

        private Vector3 _lastDragPos;
        private bool _dragging;

        public bool Click1Down() => Input.GetMouseButtonDown(0);
        public bool Click1Hold() => Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0);
        public bool Click1Up() => Input.GetMouseButtonUp(0);
        public bool Click2Down() => Input.GetMouseButtonDown(1);
        public bool Click2Hold() => Input.GetMouseButton(1) && !Input.GetMouseButtonDown(1);
        public bool Click2Up() => Input.GetMouseButtonUp(1);

        /// <summary>True when the pointer is over a UI element of the event system.</summary>
        public bool CursorOnUIObject()
        {
            var es = UnityEngine.EventSystems.EventSystem.current;
            if (es == null) return false;
            var data = new UnityEngine.EventSystems.PointerEventData(es) { position = GetCursorPos() };
            var hits = new System.Collections.Generic.List<UnityEngine.EventSystems.RaycastResult>();
            es.RaycastAll(data, hits);
            return hits.Count > 0;
        }

        public Vector2 GetCursorPos() => new Vector2(Input.mousePosition.x, Input.mousePosition.y);

        public Vector2 GetCursorPosInvY() => new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);

        /// <summary>True when the cursor is inside the IMGUI rect (y down).</summary>
        public bool CursorOnUI(Rect rect) => rect.Contains(GetCursorPosInvY());

        public bool CursorOnUIs(Rect[] rects)
        {
            if (rects == null) return false;
            Vector2 p = GetCursorPosInvY();
            foreach (Rect r in rects)
            {
                if (r.Contains(p)) return true;
            }
            return false;
        }

        /// <summary>
        /// Wheel input in notches: the vertical wheel, else the horizontal one. Returns false when
        /// the wheel did not move this frame.
        /// </summary>
        public bool ScrollHV(out float delta)
        {
            Vector2 d = Input.mouseScrollDelta;
            delta = !d.y.Equals(0f) ? d.y : d.x;
            return !delta.Equals(0f);
        }

        /// <summary>
        /// Gestures of the frame: deltaZoom from the wheel (0.1 a notch), and while the right
        /// button is held, the vertical drag (deltaDragV) and the horizontal drag (deltaRotate),
        /// one unit per 100 pixels.
        /// </summary>
        public void Zoom_n_drag2V_n_rotate2D(out float deltaZoom, out float deltaDragV, out float deltaRotate)
        {
            deltaZoom = Input.mouseScrollDelta.y * ZoomPerNotch;
            deltaDragV = 0f;
            deltaRotate = 0f;

            Vector3 pos = Input.mousePosition;
            if (Input.GetMouseButtonDown(1))
            {
                _dragging = true;
                _lastDragPos = pos;
            }
            else if (_dragging && Input.GetMouseButton(1))
            {
                Vector3 d = pos - _lastDragPos;
                deltaDragV = d.y / DragPixelsPerUnit;
                deltaRotate = d.x / DragPixelsPerUnit;
                _lastDragPos = pos;
            }
            if (!Input.GetMouseButton(1))
            {
                _dragging = false;
            }
        }
    }
}

namespace Global
{
    /// <summary>Zalnorel.Global.PC under the name Global.PC.</summary>
    public sealed class PC : Zalnorel.Global.PC
    {
        private PC() { }
    }
}

/// <summary>Zalnorel.Global.PC under the plain name PC.</summary>
public sealed class PC : Zalnorel.Global.PC
{
    private PC() { }
}
