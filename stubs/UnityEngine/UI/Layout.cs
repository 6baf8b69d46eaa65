// Stand-in for Unity UI's scrolling, layout and effect components (ScrollRect, Scrollbar, Mask, LayoutElement,
// layout groups, Shadow, Outline): plain data. A vertical layout group's preferred height is worked out from its
// active children as Unity lays them out (padding, spacing, each child's preferred or set height). Once a frame
// (EngineHost) a horizontal layout group places its active children in a row centred on itself (each as wide as its
// preferred width), and a touch that slides moves the content of every live scroll view by as much as it slid.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class ScrollRect : Behaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform content { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public Vector2 velocity { get; set; }
        public float verticalNormalizedPosition { get; set; } = 1f;

        static Vector3? s_last;

        /// <summary>The canvas's part of a frame: scroll views follow a sliding touch, rows are laid out.</summary>
        internal static void Step(List<ScrollRect> scrolls, List<HorizontalLayoutGroup> rows)
        {
            if (Input.GetMouseButton(0) && s_last != null)
            {
                var delta = Input.mousePosition - s_last.Value;
                foreach (var scroll in scrolls.Where(s => s.enabled && s.content != null))
                {
                    scroll.content.localPosition += new Vector3(delta.x, delta.y, 0f);
                }
            }
            s_last = Input.GetMouseButton(0) ? Input.mousePosition : (Vector3?)null;
            foreach (var row in rows)
            {
                var children = row.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
                var widths = children.Select(t => { var e = t.GetComponent<LayoutElement>(); return e != null && e.preferredWidth >= 0f ? e.preferredWidth : 0f; }).ToList();
                var x = -(widths.Sum() + row.spacing * System.Math.Max(0, children.Count - 1)) / 2f;
                for (int i = 0; i < children.Count; ++i)
                {
                    var p = children[i].localPosition;
                    children[i].localPosition = new Vector3(x + widths[i] / 2f, p.y, p.z);
                    x += widths[i] + row.spacing;
                }
            }
        }
    }

    public class Scrollbar : Selectable
    {
        public float value { get; set; }
    }

    public class Mask : Behaviour { }

    public class LayoutElement : Behaviour
    {
        public float preferredWidth { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public abstract class HorizontalOrVerticalLayoutGroup : Behaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public float preferredHeight
        {
            get
            {
                var children = transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToList();
                var heights = children.Select(t =>
                {
                    var element = t.GetComponent<LayoutElement>();
                    return element != null && element.preferredHeight >= 0f ? element.preferredHeight : ((RectTransform)t).sizeDelta.y;
                });
                return padding.top + padding.bottom + heights.Sum() + spacing * System.Math.Max(0, children.Count - 1);
            }
        }
    }

    public class Shadow : Behaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow { }
}
