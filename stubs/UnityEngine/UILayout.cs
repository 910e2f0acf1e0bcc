// Stand-in for the Unity engine (UI layout components): only the types and members the project calls.
// LayoutElement is plain (its values are kept; no layout group reads them here). AspectRatioFitter is
// real: it sizes its RectTransform from the aspect ratio when set, enabled, or when the rects change.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : EventSystems.UIBehaviour
    {
        public float minWidth { get; set; } = -1f;
        public float minHeight { get; set; } = -1f;
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : EventSystems.UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }

        AspectMode mode;
        float ratio = 1f;
        bool applying;

        public AspectMode aspectMode { get => mode; set { mode = value; Apply(); } }
        public float aspectRatio { get => ratio; set { ratio = value; Apply(); } }

        protected override void OnEnable() => Apply();

        internal void Apply()
        {
            var rt = transform as RectTransform;
            if (applying || rt == null || !isActiveAndEnabled || ratio <= 0f || mode == AspectMode.None) return;
            applying = true;
            try
            {
                var r = rt.rect;
                switch (mode)
                {
                    case AspectMode.WidthControlsHeight: rt.SetSize(1, r.width / ratio); break;
                    case AspectMode.HeightControlsWidth: rt.SetSize(0, r.height * ratio); break;
                    default:
                        var parent = rt.parent as RectTransform;
                        if (parent == null) break;
                        var p = parent.rect;
                        var size = new Vector2(p.width, p.height);
                        if ((p.height * ratio < p.width) ^ (mode == AspectMode.FitInParent)) size.y = p.width / ratio;
                        else size.x = p.height * ratio;
                        rt.anchorMin = Vector2.zero;
                        rt.anchorMax = Vector2.one;
                        rt.anchoredPosition = Vector2.zero;
                        rt.sizeDelta = size - new Vector2(p.width, p.height);
                        break;
                }
            }
            finally { applying = false; }
        }
    }
}
