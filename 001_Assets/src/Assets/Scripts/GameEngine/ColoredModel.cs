using UnityEngine;

namespace Forest
{
    /// <summary>
    /// 子孫のメッシュに色 (シェーダーの _Color) を掛ける.
    /// </summary>
    public class ColoredModel : MonoBehaviour
    {
        [SerializeField]
        private Color color = Color.white;

        private MaterialPropertyBlock block;

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                Apply();
            }
        }

        void OnEnable()
        {
            Apply();
        }

        private void Apply()
        {
            if (!enabled)
            {
                return;
            }
            block = block ?? new MaterialPropertyBlock();
            block.Clear();
            block.AddColor("_Color", color);
            foreach (var renderer in GetComponentsInChildren<MeshRenderer>(true))
            {
                renderer.SetPropertyBlock(block);
            }
        }
    }
}
