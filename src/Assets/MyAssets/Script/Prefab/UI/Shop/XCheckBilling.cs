/*
 * Validates the Google Play purchases still held in the inventory with the game server, one at a
 * time, while this object is active. Enabling it subscribes to the billing events and starts
 * billing. A supported result queries the crystal products and pushes each returned purchase onto
 * m_productStack. ReqPurchase sends the top purchase to the shop validation URL, and
 * OnNetShopPurchase pops it; on success it rebuilds the player's items and consumes the product,
 * and that consume event triggers the next request. Any failure or an empty stack deactivates the
 * object, and OnDisable then unsubscribes, ends billing and notifies recieveObj.
 */
using UnityEngine;
using LitJson;
using System.Collections;
using System.Collections.Generic;

public class XCheckBilling : MonoBehaviour
{
    public GameObject   goodsInfo   = null;

    public GameObject   recieveObj  = null;
    /// <summary>
    /// Message name sent to recieveObj from OnDisable, so the receiver needs a method with this
    /// name.
    /// </summary>
    public string       functionName = "OnCheckBillComplete";

    /// <summary>
    /// Delay in seconds for every Invoke below; Invoke finds methods by name, so renaming
    /// QueryInventory or EndBilling breaks those calls.
    /// </summary>
    private float       m_fDelayTime = 0.05f;
    /// <summary>
    /// Purchases waiting for validation; the top one is peeked when requested and popped only when
    /// the server answers.
    /// </summary>
    private Stack<GooglePurchase>   m_productStack  = new Stack<GooglePurchase>();
	// Use this for initialization
    void Awake()
    {
    }

	void Start ()
    {
	}

    void Update()
    {
    }

    void OnEnable()
    {
        // Added here and removed in OnDisable, so these handlers run only while the object is
        // active.
        GoogleIABManager.billingSupportedEvent          += billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent       += billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent   += queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent      += queryInventoryFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent  += consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent     += consumePurchaseFailedEvent;

        ZNativeSDK.StartBilling();
    }

    void OnDisable()
    {
        GoogleIABManager.billingSupportedEvent          -= billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent       -= billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent   -= queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent      -= queryInventoryFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent  -= consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent     -= consumePurchaseFailedEvent;

        ZNativeSDK.EndBilling();

        if (recieveObj != null)
        {
            // Sent on every disable, whether billing finished or failed.
            recieveObj.SendMessage(functionName);
        }
    }

    private void QueryInventory()
    {
        // Cleared so that purchases from an earlier query are not validated again.
        m_productStack.Clear();
        string[] arr = ZShopItem.GetCrystalProducts();
        ZNativeSDK.QueryInventory(arr);
    }

    private void ReqPurchase()
    {
        if (m_productStack.Count > 0)
        {
            // Peek rather than Pop, because OnNetShopPurchase pops this same entry when the reply
            // arrives.
            GooglePurchase purchase = m_productStack.Peek();

            // This wait is popped in OnNetShopPurchase.
            XMainManager.instance.PushWait(this.gameObject, string.Empty);
            Dictionary<string,string> response = new Dictionary<string, string>();
            response.Add("productid", purchase.productId);
            response.Add("token", purchase.purchaseToken);
            response.Add("ordernumber", purchase.orderId);
            StartCoroutine(ZGameNet.ReqServer(ZGameURL.ShopValidateURL, response, OnNetShopPurchase));
        }
        else
        {
            // No purchase is left, and deactivating runs OnDisable.
            this.gameObject.SetActive(false);
        }
    }

    private void EndBilling()
    {
        this.gameObject.SetActive(false);
    }

    private void billingSupportedEvent()
    {    
        Invoke("QueryInventory",m_fDelayTime);
    }

    private void billingNotSupportedEvent(string error)
    {
        Invoke("EndBilling",m_fDelayTime);
    }

    private void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        foreach (GooglePurchase purchase in purchases)
        {
            m_productStack.Push(purchase);
        }
        if (m_productStack.Count > 0)
        {
            ReqPurchase();
        }
        else
        {
            Invoke("EndBilling",m_fDelayTime);
        }
    }

    private void queryInventoryFailedEvent(string error)
    {
        Invoke("EndBilling",m_fDelayTime);
    }

    private void consumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        if (m_productStack.Count > 0)
        {
             ReqPurchase();
        }
        else
        {
            Invoke("EndBilling",m_fDelayTime);
        }
    }

    private void consumePurchaseFailedEvent(string error)
    {
        Invoke("EndBilling",m_fDelayTime);
    }

    private void OnNetShopPurchase(int result, JsonData jsonData)
    {
        XMainManager.instance.PopWait(this.gameObject, string.Empty);
        // Popped for every result, so a rejected purchase is dropped rather than retried.
        GooglePurchase purchase = m_productStack.Pop();

        switch (result)
        {
            case 0:
                try
                {
                    // The server's item list replaces the player's items; each entry is a pair of
                    // integers, so an entry [3, 10] calls AddItem(3, 10).
                    ZGameApp.Player.ItemReset();
                    for (int i = 0; i < jsonData["items"].Count;++i)
                    {
                        ZGameApp.Player.AddItem(int.Parse(jsonData["items"][i][0].ToString()),int.Parse(jsonData["items"][i][1].ToString()));
                    }
                    goodsInfo.SendMessage("UpdateInfo");
                    ZNativeSDK.ConsumeProduct(purchase.productId);
                }
                catch (KeyNotFoundException e)
                {
                    ZNativeSDK.ShowAlert("STUM", e.ToString(), "OK", string.Empty);
                    Debug.LogException(e);
                }
                // Returning here leaves the next request to consumePurchaseSucceededEvent.
                return;
        }

        // Non-zero results move straight on to the next purchase, or end billing when none remain.
        if (m_productStack.Count > 0)
        {
            ReqPurchase();
        }
        else
        {
            Invoke("EndBilling",m_fDelayTime);
        }
    }
}
