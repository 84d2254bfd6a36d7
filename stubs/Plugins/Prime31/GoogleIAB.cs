// Stand-in for Prime31's GoogleIAB plugin (Google Play in-app billing): the billing service answers
// unpaid. Billing is supported, the inventory holds nothing and a purchase fails; only a test's own call
// (GoogleIAB.pay) makes a product paid: then its purchase succeeds and it stays in the inventory until
// consumed. The answers come as GoogleIABManager's events. No key is given, no receipt is made.
using System;
using System.Collections.Generic;

public class GooglePurchase
{
	public string productId;
	public string orderId;
	public string purchaseToken;
}

public class GoogleSkuInfo { }

public static class GoogleIABManager
{
	public static Action billingSupportedEvent;
	public static Action<string> billingNotSupportedEvent;
	public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static Action<string> queryInventoryFailedEvent;
	public static Action<GooglePurchase> purchaseSucceededEvent;
	public static Action<string> purchaseFailedEvent;
	public static Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static Action<string> consumePurchaseFailedEvent;
}

public static class GoogleIAB
{
	/// <summary>The paid purchases not consumed yet.</summary>
	public static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
	static int s_LastOrder;

	/// <summary>Not the plugin's: a test's own call, the buyer paying for the product on the store.</summary>
	public static GooglePurchase pay(string productId)
	{
		s_LastOrder++;
		GooglePurchase purchase = new GooglePurchase { productId = productId, orderId = "GPA.STANDIN-" + s_LastOrder, purchaseToken = Guid.NewGuid().ToString("N") };
		owned.Add(purchase);
		return purchase;
	}

	public static void init()
	{
		GoogleIABManager.billingSupportedEvent?.Invoke();
	}

	public static void unbindService() { }

	public static void queryInventory(string[] skus)
	{
		GoogleIABManager.queryInventorySucceededEvent?.Invoke(owned.FindAll(p => Array.IndexOf(skus, p.productId) >= 0), new List<GoogleSkuInfo>());
	}

	public static void purchaseProduct(string sku)
	{
		GooglePurchase purchase = owned.Find(p => p.productId == sku);
		Console.WriteLine("[billing] purchase " + sku + (purchase == null ? ": not paid" : ": paid, order " + purchase.orderId));
		if (purchase == null) GoogleIABManager.purchaseFailedEvent?.Invoke("not paid");
		else GoogleIABManager.purchaseSucceededEvent?.Invoke(purchase);
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase = owned.Find(p => p.productId == sku);
		if (purchase == null) GoogleIABManager.consumePurchaseFailedEvent?.Invoke("not owned");
		else
		{
			owned.Remove(purchase);
			GoogleIABManager.consumePurchaseSucceededEvent?.Invoke(purchase);
		}
	}
}
