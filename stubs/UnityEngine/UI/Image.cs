// Stand-in for Unity UI (UnityEngine.UI Graphic, Image, ICanvasRaycastFilter): widgets as plain data.
namespace UnityEngine.UI
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : Behaviour
    {
        Material m_material;

        public Color color { get; set; } = Color.white;

        /// <summary>Each graphic has its own material here.</summary>
        public virtual Material material
        {
            get { return m_material ?? (m_material = new Material()); }
            set { m_material = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }

        public float fillAmount { get; set; } = 1f;

        /// <summary>Sprites here have no pixel size, so the size stays as it is.</summary>
        public void SetNativeSize() { }
    }
}
