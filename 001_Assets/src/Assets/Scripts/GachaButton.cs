/*
 * Fills a gacha button with its jem cost and draw count. When the user has not done the free gacha
 * yet, the single premium button shows the "first" property in its place. The sold-out image is
 * exposed so that the menu can toggle it.
 */
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;
using Priratix;

namespace Forest
{
    /// <summary>
    /// ガチャのボタン
    /// </summary>
    public class GachaButton : MonoBehaviour
    {
        [SerializeField]
        NumericView jemCount;

        [SerializeField]
        Text count;

        /// <summary>
        /// 品切れ表示画像
        /// </summary>
        [SerializeField]
        Image saledImage;

        /// <summary>
        /// ボタンをセットアップする
        /// </summary>
        /// <param name="property">ガチャプロパティ</param>
        public void Setup( GachaProperty property )
        {
            // 無料の場合、所定のプロパティに変更する
            if (!UserDataManager.Instance.BasicInfo.FreeGachaIsDone && property.symbol == "premium_x1")
            {
                // Only this button's display uses the substitute; the property that GachaMenu
                // attaches to the click in Awake stays the premium one.
                property = PropertyManager.Instance.GachaPropertySheet.Records["first"];
            }

            // The lambda captures the property chosen above, so the view reads that record's jem
            // cost.
            jemCount.SetValue( () => property.jemCost );
            count.text = property.count + "回";
        }

        public Image SaledImage
        {
            get { return saledImage; }
        }
    }
}
