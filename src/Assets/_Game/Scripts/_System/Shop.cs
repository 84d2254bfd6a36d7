/*
 * Two shop confirmation pages. XShopItemGooglePurchase runs a Google in-app purchase: enabling it
 * starts a billing check, whose completion attaches the billing event handlers and starts billing;
 * Buy requests the product, a successful purchase is validated by the game server, the returned
 * item list replaces the player's items, and the product is consumed before the result is
 * reported. XShopItemPurchase only confirms and hands the product ID back, comparing the crystal
 * balance for crystal-priced items. Both report every outcome through the callback given to
 * InitPurchaseInfo before deactivating, and deactivation clears that callback.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

/** \addtogroup XNet
 *  @{
 */

/**
 *  \brief 구글결재 구매페이지
 */
public class XShopItemGooglePurchase : MonoBehaviour 
{
    public UILabel labelDesc;
    public UISprite spriteIcon;
    public XOptionStore optionStore;
    public GameObject buyButton;
    public GameObject cancelButton;
    public GameObject contentsObj;
    public XCheckBilling checkBilling;

    private ZShopItem m_shopItem;
    private System.Action<int, string> m_eventHandle;
    /// <summary>
    /// Crystal balance snapshot: taken on enable to detect a change made by the billing check, and
    /// taken again after server validation as the value passed to the callback once the product is
    /// consumed.
    /// </summary>
    private int m_nCurCrystal;
    /// <summary>
    /// Delay in seconds for every name-based Invoke on this page.
    /// </summary>
    private float m_fDelayTime = 0.05f;

    // Use this for initialization
    void Awake () 
    {
    
    }
    
    // Use this for initialization
    void Start () 
    {
    
    }
    
    // Update is called once per frame
    void Update () 
    {
    
    }

    /**
    *  \brief 페이지가 활성화 될때 호출된다.
    */
    void OnEnable()
    {
        // The buttons stay hidden until one of the billing-support events shows them.
        buyButton.SetActive(false);
        cancelButton.SetActive(false);
        XMainManager.instance.PushWait(gameObject, string.Empty);
        m_nCurCrystal = ZGameApp.Player.crystal;

        // The check is pointed at this page before it is activated; OnCheckBillComplete clears the
        // reference again.
        checkBilling.recieveObj = gameObject;
        checkBilling.gameObject.SetActive(true);
    }
    
    /**
    *  \brief 페이지가 삭제 될때 호출된다.
    */
    void OnDisable()
    {
        // Removes the handlers InitBilling added, so a closed page receives no further billing
        // events.
        GoogleIABManager.billingSupportedEvent      -= billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent   -= billingNotSupportedEvent;
        GoogleIABManager.purchaseSucceededEvent     -= purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent        -= purchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;

        ZNativeSDK.EndBilling();

        // Ends the purchase; InitPurchaseInfo must be called again before the page is used for
        // another one.
        m_eventHandle = null;
        m_shopItem = null;

    }

    /**
    *  \brief 페이지 초기정보 설정
    *  \param item             구매정보
    *  \param eventHandle      구매시 발생하는 strategy
    */
    public void InitPurchaseInfo(ZShopItem item, System.Action<int, string> eventHandle)
    {
        // Re-shows the contents that PurchaseProduct hides.
        contentsObj.SetActive(true);

        m_shopItem = item;
        m_eventHandle = eventHandle;

        switch(item.category)
        {
        // Only category 1 is priced in won and goes through Google billing. With quantity 100 and
        // priceWon 3300, {1:N0} prints "3,300" under a culture using comma separators. Categories
        // 2 and 3 log an error but still fill the label, and any other category leaves the icon
        // and text from the previous item.
        case 1:
            spriteIcon.spriteName = "main_option_shop_Cristal";
            spriteIcon.MakePixelPerfect();
            labelDesc.text = string.Format("크리스탈 [0099FF]{0}개[FFFFFF]를 [FF8800]{1:N0}원[FFFFFF] 에 구입하시겠습니까 ?", item.quantity, item.priceWon);
            break;
        case 2:
            Debug.LogError("invalid item category");
            spriteIcon.spriteName = "main_Gold";
            spriteIcon.MakePixelPerfect();
            labelDesc.text = string.Format("골드 [0099FF]{0}개[FFFFFF]를 크리스탈 [FF8800]{1}개[FFFFFF] 에 구입하시겠습니까 ?", item.quantity, item.priceCrystal);
            break;
        case 3:
            Debug.LogError("invalid item category");
            spriteIcon.spriteName = "main_Energy";
            spriteIcon.MakePixelPerfect();
            labelDesc.text = string.Format("에너지 드링크 [0099FF]{0}개[FFFFFF]를 크리스탈 [FF8800]{1}개[FFFFFF] 에 구입하시겠습니까 ?", item.quantity, item.priceCrystal);
            break;
        }
    }

    /**
    *  \brief 결제 서비스 초기화
    */
    void InitBilling()
    {
        // These are the subscriptions OnDisable removes; they are made only after the billing
        // check has completed.
        GoogleIABManager.billingSupportedEvent      += billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent   += billingNotSupportedEvent;
        GoogleIABManager.purchaseSucceededEvent     += purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent        += purchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

        // The handlers are attached first so they are in place for the events billing raises.
        ZNativeSDK.StartBilling();

    }

    /**
    *  \brief 결제 요청
    */
    void PurchaseProduct()
    {
        // The contents stay hidden while the purchase is pending; InitPurchaseInfo shows them
        // again.
        contentsObj.SetActive(false);
        ZNativeSDK.PurchaseProduct(m_shopItem.productID.ToString());
    }

    void EndBilling()
    {
        // Deactivating runs OnDisable, which unsubscribes, ends billing and clears the item and
        // callback.
        gameObject.SetActive(false);
    }

    void OnButtonBuy()
    {
        switch(m_shopItem.category)
        {
        case 1:
            PurchaseProduct();
            break;
        case 2:
            // Categories 2 and 3 are never bought here; they are reported as cancelled with result
            // 0.
            m_eventHandle(0, "아이템 구입이 취소되었습니다.");
            gameObject.SetActive(false);
            break;
        case 3:
            m_eventHandle(0, "아이템 구입이 취소되었습니다.");
            gameObject.SetActive(false);
            break;
        }
    }

    void OnButtonCancel()
    {
        // The callback runs before deactivation because OnDisable sets m_eventHandle to null.
        m_eventHandle(0, "아이템 구입이 취소되었습니다.");
        gameObject.SetActive(false);
    }

    void OnCheckBillComplete()
    {
        XMainManager.instance.PopWait(gameObject, string.Empty);

        // The crystal effect animates from the enable-time snapshot to the current balance, and
        // only when the check changed it.
        if(m_nCurCrystal != ZGameApp.Player.crystal)
        {
            optionStore.PlayCrystalEffect(m_nCurCrystal, ZGameApp.Player.crystal);
        }

        checkBilling.recieveObj = null;
        // Invoke looks the method up by name, so renaming InitBilling would stop this call without
        // a compile error.
        Invoke("InitBilling", m_fDelayTime);
    }

    void billingSupportedEvent()
    {
        buyButton.SetActive(true);
        cancelButton.SetActive(true);
    }

    void billingNotSupportedEvent( string error )
    {
        buyButton.SetActive(true);
        cancelButton.SetActive(true);

        // The failure is reported right away and the page closes after the delay.
        m_eventHandle(0, "결재서비스를 사용할 수 없습니다");
        Invoke("EndBilling", m_fDelayTime);
    }
    
    void purchaseSucceededEvent(GooglePurchase purchase)
    {
        XMainManager.instance.PushWait(gameObject, string.Empty);

        // The server validates the purchase from the product id, purchase token and order id.
        Dictionary<string, string> item = new Dictionary<string, string>() {
            {"productid", purchase.productId},
            {"token", purchase.purchaseToken},
            {"ordernumber", purchase.orderId}
        };

        // The reply arrives in OnNetShopPurchase, which pops the wait pushed above.
        StartCoroutine(ZGameNet.ReqServer(ZGameURL.ShopValidateURL, item, OnNetShopPurchase));
    }
    
    void purchaseFailedEvent( string error )
    {
        m_eventHandle(0, "아이템 구입이 취소되었습니다.");
        Invoke("EndBilling", m_fDelayTime);
    }

    void consumePurchaseSucceededEvent(GooglePurchase purchase)
    {
        // Success and failure of the consume report the same way: the balance captured in
        // OnNetShopPurchase and a null message, then the page closes.
        m_eventHandle(m_nCurCrystal, null);
        Invoke("EndBilling", m_fDelayTime);
    }
    
    void consumePurchaseFailedEvent( string error )
    {
        m_eventHandle(m_nCurCrystal, null);
        Invoke("EndBilling", m_fDelayTime);
    }

    private void OnNetShopPurchase( int result, JsonData jsonData )
    {
        XMainManager.instance.PopWait(gameObject, string.Empty);

        switch(result) 
        {
            // Only result 0 counts as success; any other code reports a failure and closes the
            // page.
            case 0:
            {
                try
                {
                    XMainManager.instance.PlaySound(XMainManager.SND.ITEM_BUY);

                    // Captured before the item list is rebuilt; this is the value the consume
                    // handlers pass to the callback.
                    m_nCurCrystal = ZGameApp.Player.crystal;

                    // The server's list replaces the local items: each entry is an [id, count]
                    // pair, so [[5,2],[9,1]] becomes AddItem(5,2) then AddItem(9,1).
                    ZGameApp.Player.ItemReset();
                    for(int i=0; i<jsonData["items"].Count; i++)
                    {
                        ZGameApp.Player.AddItem(int.Parse(jsonData["items"][i][0].ToString()), int.Parse(jsonData["items"][i][1].ToString()));
                    }

                    // Consumption happens only after the server accepted the purchase and the
                    // items were applied; its events end the flow.
                    ZNativeSDK.ConsumeProduct(m_shopItem.productID.ToString());
                }
                catch(KeyNotFoundException e)
                {
                    // When the response lacks a key, the exception is logged and nothing more
                    // happens here: the product is not consumed and the page stays open.
                    Debug.LogException(e);
                }
            }
            break;
            default:
                m_eventHandle(0, "아이템을 구입할 수 없습니다.");
                Invoke("EndBilling", m_fDelayTime);
                break;
        }
    }
}

/**
 *  \brief 크리스탈 구매페이지
 */
public class XShopItemPurchase : MonoBehaviour 
{
    public UILabel labelDesc;
    public UISprite spriteIcon;

    private ZShopItem m_shopItem;
    private System.Action<int, string> m_eventHandle;

    // Use this for initialization
    void Awake () 
    {
    
    }
    
    // Use this for initialization
    void Start () 
    {
    
    }
    
    // Update is called once per frame
    void Update () 
    {
    
    }
    
    /**
    *  \brief 페이지가 삭제 될때 호출된다.
    */
    void OnDisable()
    {
        // Because this is cleared on every close, each InitPurchaseInfo call covers exactly one
        // buy or cancel.
        m_eventHandle = null;
        m_shopItem = null;
    }

    /**
    *  \brief 페이지 초기정보 설정
    *  \param item             구매정보
    *  \param eventHandle      구매시 발생하는 strategy
    */
    public void InitPurchaseInfo(ZShopItem item, System.Action<int, string> eventHandle)
    {
        m_shopItem = item;
        m_eventHandle = eventHandle;

        // Unlike the Google page, categories 1 to 4 are handled and any other value only logs;
        // category 2 formats the gold quantity with separators, e.g. 10000 as "10,000".
        switch(item.category)
        {
        case 1:
            spriteIcon.spriteName = "main_option_shop_Cristal";
            spriteIcon.MakePixelPerfect();
            labelDesc.text = string.Format("크리스탈 [0099FF]{0}개[FFFFFF]를 [FF8800]{1:N0}원[FFFFFF] 에 구입하시겠습니까 ?", item.quantity, item.priceWon);
            break;
        case 2:
            spriteIcon.spriteName = "main_Gold";
            spriteIcon.MakePixelPerfect();
            labelDesc.text = string.Format("골드 [0099FF]{0:N0}개[FFFFFF]를 크리스탈 [FF8800]{1}개[FFFFFF] 에 구입하시겠습니까 ?", item.quantity, item.priceCrystal);
            break;
        case 3:
            spriteIcon.spriteName = "main_Energy";
            spriteIcon.MakePixelPerfect();
            labelDesc.text = string.Format("에너지 드링크 [0099FF]{0}개[FFFFFF]를 크리스탈 [FF8800]{1}개[FFFFFF] 에 구입하시겠습니까 ?", item.quantity, item.priceCrystal);
            break;
        case 4:
            spriteIcon.spriteName = "main_SkillPoint";
            spriteIcon.MakePixelPerfect();
            labelDesc.text = string.Format("스킬포인트 [0099FF]{0}개[FFFFFF]를 크리스탈 [FF8800]{1}개[FFFFFF] 에 구입하시겠습니까 ?", item.quantity, item.priceCrystal);
            break;
        default:
            Debug.LogError("Invalid category");
            break;
        }
    }

    void OnButtonBuy()
    {
        // Callback contract: productID with a null message to proceed, productID with a message
        // when crystals are short, and 0 with a message on cancel or an unknown category. Category
        // 1 passes straight through, leaving payment to the caller.
        switch(m_shopItem.category)
        {
        case 1:
            m_eventHandle(m_shopItem.productID, null);
            break;
        case 2:
            // The comparison is strict, so a balance of 10 against a price of 10 proceeds and 9 is
            // refused; nothing is deducted here.
            if(ZGameApp.Player.crystal < m_shopItem.priceCrystal)
            {
                m_eventHandle(m_shopItem.productID, "크리스탈이 모자라 골드 구입이 취소되었습니다.");
            }
            else
            {
                m_eventHandle(m_shopItem.productID, null);
            }
            break;
        case 3:
            if(ZGameApp.Player.crystal < m_shopItem.priceCrystal)
            {
                m_eventHandle(m_shopItem.productID, "크리스탈이 모자라 에너지 드링크 구입이 취소되었습니다.");
            }
            else
            {
                m_eventHandle(m_shopItem.productID, null);
            }
            break;
        case 4:
            if(ZGameApp.Player.crystal < m_shopItem.priceCrystal)
            {
                m_eventHandle(m_shopItem.productID, "크리스탈이 모자라 스킬포인트 구입이 취소되었습니다.");
            }
            else
            {
                m_eventHandle(m_shopItem.productID, null);
            }
            break;
        default:
            Debug.LogError("Invalid category");
            m_eventHandle(0, "아이템 구입이 취소되었습니다.");
            break;
        }

        // Every branch reports through the callback before this, because OnDisable then clears it.
        gameObject.SetActive(false);
    }

    void OnButtonCancel()
    {
        m_eventHandle(0, "아이템 구입이 취소되었습니다.");
        gameObject.SetActive(false);
    }

}
