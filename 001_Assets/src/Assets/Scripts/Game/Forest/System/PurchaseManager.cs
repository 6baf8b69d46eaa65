using System;
using Priratix;
using UnityEngine;
using Forest;
using UnityEngine.UI;

namespace Forest
{
#if DEBUG
    [DebugWindow(Caption = "ショップアイテム・プロパティ", Order = 11750, Open = true, Close = true, Suspend = true, Resume = true)]
#endif
    public class ShopItemProperty
    {
        public ShopItemProperty() { }

        /// <summary>
        /// 識別シンボル.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "シンボル", Order = 100),
         DebugEditableTrashBoxString(LineCount = 1)]
#endif
        public string symbol { get; set; }

        /// <summary>
        /// 割引なしの数.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "割引なしの数", Order = 200),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int count { get; set; }

        /// <summary>
        /// おまけの数.
        /// </summary>
#if DEBUG
        [DebugEntity(Caption = "おまけの数", Order = 300),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer)]
#endif
        public int omake { get; set; }

        /// <summary>
        /// コストの数
        /// </summary>
        public int TotalCount { get { return this.count + this.omake; } }

        /// <summary>
        /// 販売価格
        /// </summary>
        private int iOS_price { get; set; }
#if DEBUG
        [DebugEntity(Caption = "販売価格/円", Order = 500),
         DebugEditableValue(ValueType = DebugEditableValueTypes.Integer),
         KeyPath(".iOS.販売価格/円", ReplacementString = ".iOS.販売価格/円")]
#endif
        private int android_price { get; set; }
        /// <summary>
        /// 販売価格
        /// </summary>
        public int Price { get { return this.android_price; } }

        private string iOS_productID { get; set; }
#if DEBUG
        [DebugEntity(Caption = "PID", Order = 700),
         DebugEditableTrashBoxString(LineCount = 1),
         KeyPath(".iOS.PID", ReplacementString = ".iOS.PID")]
#endif
        private string android_productID { get; set; }
        /// <summary>
        /// 商品ID
        /// </summary>
        public string ProductID { get { return this.android_productID; } }
    }
}

namespace Forest
{
    /// <summary>
    /// ストアへの接続の状態.
    /// </summary>
    public enum StoreKitState
    {
        None,
        Success,
        Failure,
    }

    /// <summary>
    /// 購入の結果.
    /// </summary>
    public enum PurchaseState
    {
        None,
        Purchased,
        AlreadyOwned,
        Canceled,
        Failed,
    }

    /// <summary>
    /// ストア (Google Play) での購入を管理する.
    /// 支払われた購入の情報 (商品シンボル, 署名, レシート) はサーバーに届けるまで PlayerPrefs に残し,
    /// アプリを抜けても次のタイトル画面やショップで届け直す.
    /// </summary>
    public class PurchaseManager
    {
        /// <summary>
        /// 購入の結果と, 支払われた場合のレシート.
        /// </summary>
        public class PurchaseResult
        {
            public PurchaseState state;
            public string signature;
            public string originalJson;
        }

        const string SymbolKey = "purchasingSymbol";
        const string SignatureKey = "purchasingSignature";
        const string OrgJsonKey = "purchasingOrgJson";

        /// <summary>買い切りの商品 (消費しない).</summary>
        const string NonConsumableSymbol = "banner_off";

        static PurchaseManager s_instance;

        public static PurchaseManager instance
        {
            get { return s_instance ?? (s_instance = new PurchaseManager()); }
        }

        public StoreKitState GetStoreKitState { get; private set; }

        /// <summary>
        /// 最後の購入 (または取り直し) の結果.
        /// </summary>
        public PurchaseResult Result { get; private set; }

        public string PurchasingSymbol { get { return PlayerPrefs.GetString(SymbolKey, null); } }

        public string PurchasingSignature { get { return PlayerPrefs.GetString(SignatureKey, null); } }

        public string PurchasingOrgJson { get { return PlayerPrefs.GetString(OrgJsonKey, null); } }

        PurchaseManager()
        {
            Result = new PurchaseResult();
        }

        /// <summary>
        /// ストアに接続する.
        /// </summary>
        public void loadStore()
        {
            GetStoreKitState = StoreKitState.None;
            GooglePlayBilling.BillingClient.StartConnection(ok => GetStoreKitState = ok ? StoreKitState.Success : StoreKitState.Failure);
        }

        /// <summary>
        /// サーバーに届けていない購入があるかどうか.
        /// </summary>
        public bool IsExistPurchasingInfo()
        {
            return PlayerPrefs.HasKey(SymbolKey) && PlayerPrefs.HasKey(SignatureKey) && PlayerPrefs.HasKey(OrgJsonKey);
        }

        /// <summary>
        /// これから買う商品を記録する.
        /// </summary>
        public void SetPurchasingInfo(string symbol)
        {
            PlayerPrefs.SetString(SymbolKey, symbol);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// 商品を買う. 支払われたらレシートを記録する.
        /// </summary>
        public IAction purchase(ShopItemProperty item)
        {
            var finished = false;
            Result = new PurchaseResult();
            GooglePlayBilling.BillingClient.LaunchPurchaseFlow(item.ProductID, (response, bought) =>
            {
                switch (response)
                {
                    case GooglePlayBilling.BillingResponse.OK:
                        Receive(bought);
                        break;
                    case GooglePlayBilling.BillingResponse.ItemAlreadyOwned:
                        Result = new PurchaseResult { state = PurchaseState.AlreadyOwned };
                        break;
                    default:
                        Result = new PurchaseResult { state = PurchaseState.Canceled };
                        break;
                }
                finished = true;
            });
            return new Until(() => finished);
        }

        /// <summary>
        /// 記録した商品の, 持っているのにサーバーに届けていない購入を取り直す.
        /// </summary>
        public IAction RecoverRetrive()
        {
            var finished = false;
            var product = PropertyManager.Instance.ShopItemPropertySheet.Records[PurchasingSymbol].ProductID;
            GooglePlayBilling.BillingClient.QueryPurchases(owned =>
            {
                var found = owned.Find(p => p.ProductId == product);
                if (found != null)
                {
                    Receive(found);
                }
                else
                {
                    Result = new PurchaseResult { state = PurchaseState.Failed };
                }
                finished = true;
            });
            return new Until(() => finished);
        }

        /// <summary>
        /// 持っている商品を消費して, また買えるようにする.
        /// </summary>
        public IAction RecoverConsume(string productId)
        {
            var finished = false;
            GooglePlayBilling.BillingClient.ConsumePurchase(productId, consumed => finished = true);
            return new Until(() => finished);
        }

        /// <summary>
        /// サーバーに届けた購入を終える (消費する商品は消費する).
        /// </summary>
        public void FinishedPurchasing()
        {
            var symbol = PurchasingSymbol;
            if (symbol != null && symbol != NonConsumableSymbol)
            {
                var product = PropertyManager.Instance.ShopItemPropertySheet.Records[symbol].ProductID;
                GooglePlayBilling.BillingClient.ConsumePurchase(product, consumed => { });
            }
            Clear();
        }

        /// <summary>
        /// 届けずに購入の記録を消す (キャンセルや失敗).
        /// </summary>
        public void FinishedReceipt()
        {
            Clear();
        }

        void Receive(GooglePlayBilling.Purchase bought)
        {
            Result = new PurchaseResult { state = PurchaseState.Purchased, signature = bought.Signature, originalJson = bought.OriginalJson };
            PlayerPrefs.SetString(SignatureKey, bought.Signature);
            PlayerPrefs.SetString(OrgJsonKey, bought.OriginalJson);
            PlayerPrefs.Save();
        }

        void Clear()
        {
            PlayerPrefs.DeleteKey(SymbolKey);
            PlayerPrefs.DeleteKey(SignatureKey);
            PlayerPrefs.DeleteKey(OrgJsonKey);
            PlayerPrefs.Save();
        }
    }
}
