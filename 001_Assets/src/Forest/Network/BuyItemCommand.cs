/*
 * Sends a purchase to the server's BuyItem function. The store's payment data and its signature
 * are nested under r, beside the shop item symbol and a platform code. No result is read back
 * beyond the base class's common fields.
 */
using JsonOrg;
using UnityEngine;

namespace Forest {
    /// <summary>
    /// アイテムを購入するリクエストを送るネットワークコマンドクラスです.
    /// </summary>
    public class BuyItemCommand : ExecuteServerCodeCommand {
        // ショップアイテムのプラットフォームを表す値
        private enum Platform {
            None = 0,
            iOS = 1001,         // iOSアプリ内課金
            Android = 1002,     // Androidアプリ内課金
            Editor = 9001,      // エディタ上で実行している
        }

        public BuyItemCommand(ShopItemProperty shopItemProp, string data, string signature)
            : base("BuyItem", MakeArguments(shopItemProp, data, signature))
        {
        }

        private static JsonObject MakeArguments(ShopItemProperty shopItemProp, string data, string signature)
        {
            var subarg = new JsonObject();
            subarg.Put("d", data);   // 購入成立時に返却された決済データ
            subarg.Put("s", signature);  // 決済データの署名

            var args = new JsonObject();
            args.Put("s", shopItemProp.symbol);      // ショップシンボル
            // The Android code (1002) is the value sent here on every platform, since the argument
            // is fixed to Platform.Android.
            args.Put("p", (int)Platform.Android);   // ユーザーが使用したプラットフォーム
            args.Put("r", subarg);
            return args;
        }
    }
}
