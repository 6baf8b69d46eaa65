// Stand-in for Unity UI's scrolling, layout and effect components (ScrollRect, Scrollbar, Mask, LayoutElement,
// layout groups, Shadow, Outline): plain data. A vertical layout group's preferred height is worked out from its
// active children as Unity lays them out (padding, spacing, each child's preferred or set height).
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
