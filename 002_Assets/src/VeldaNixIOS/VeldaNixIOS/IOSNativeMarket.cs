/*
 * Static purchase, store, restore, verification and settings entry points; every method body is
 * empty, so each call does nothing.
 */
using UnityEngine;


public class IOSNativeMarketBridge  {

	#region IOS Support

	public static void initializePurchase(string ids) {
	}
	
	public static void loadStore(string ids) {
	}
	
	public static void buyProduct(string id) {
	}
	
	public static void restorePurchases () {
	}
	
	public static void verifyLastPurchase(string url) {
	}
	
	public static void ISN_RequestInAppSettingState () {
	}
	
	#endregion
}
