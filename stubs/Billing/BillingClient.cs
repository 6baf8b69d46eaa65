// Stand-in for the Google Play in-app billing plugin that the game's PurchaseManager talks to. No store can be
// reached here: the connection is made at once, every purchase is answered unpaid (the user cancelled) and there is
// nothing to restore. Only a test's own call (AnswerNextPurchasePaid) makes the next purchase paid; that purchase
// comes with a receipt signed the way the game server stand-in checks it, and stays owned until it is consumed.
using System;
using System.Collections.Generic;
using System.Linq;
using JsonOrg;
using KiiCorp.Cloud.Storage;

namespace GooglePlayBilling
{
    public enum BillingResponse { OK, UserCanceled, ItemAlreadyOwned }

    public class Purchase
    {
        public string ProductId;
        public string OriginalJson;
        public string Signature;
    }

    public static class BillingClient
    {
        static readonly List<Purchase> s_owned = new List<Purchase>();
        static string s_paidOrderId;

        public static void StartConnection(Action<bool> onSetupFinished) { onSetupFinished(true); }

        public static void LaunchPurchaseFlow(string productId, Action<BillingResponse, Purchase> onPurchaseFinished)
        {
            if (s_owned.Any(p => p.ProductId == productId))
            {
                onPurchaseFinished(BillingResponse.ItemAlreadyOwned, null);
                return;
            }
            if (s_paidOrderId == null)
            {
                onPurchaseFinished(BillingResponse.UserCanceled, null);
                return;
            }
            var order = new JsonObject().Put("orderId", s_paidOrderId).Put("productId", productId).ToString();
            s_paidOrderId = null;
            var purchase = new Purchase { ProductId = productId, OriginalJson = order, Signature = ServerCode.Sign(order) };
            s_owned.Add(purchase);
            onPurchaseFinished(BillingResponse.OK, purchase);
        }

        /// <summary>The purchases owned and not yet consumed.</summary>
        public static void QueryPurchases(Action<List<Purchase>> onQueryFinished) { onQueryFinished(s_owned.ToList()); }

        public static void ConsumePurchase(string productId, Action<bool> onConsumeFinished)
        {
            onConsumeFinished(s_owned.RemoveAll(p => p.ProductId == productId) > 0);
        }

        /// <summary>A test's own call: the user pays for the next purchase, under this order id.</summary>
        public static void AnswerNextPurchasePaid(string orderId) { s_paidOrderId = orderId; }
    }
}
