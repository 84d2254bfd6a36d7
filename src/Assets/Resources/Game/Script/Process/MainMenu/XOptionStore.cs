using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

public class XOptionStore : MonoBehaviour
{
	public UIInput[]	inputCoupon = new UIInput[5];
	
	public GameObject	shopItemPrefab;
	
	public UILabel		labelCrystal;
	public UILabel		labelGold;
	public UILabel		labelEnergy;
	public UILabel		labelSkill;
	
	public UILabel		labelPointDesc;
	
	public UIGrid		itemGrid;
	
	public GameObject	purchasePublicObj;
	public GameObject	purchaseGoogleObj;
	public GameObject	recommendRegObj;
	public GameObject	couponObj;
	
	public GameObject	crystalObj;
	public GameObject	energyObj;
	public GameObject	goldObj;
	public GameObject	skillObj;

	public UICheckbox	checkCrystal;
	public UICheckbox	checkGold;
	public UICheckbox	checkEnergy;
	
	private int				m_curGold;
	private int				m_tarGold;
	
	private int				m_curCrystal;
	private int				m_tarCrystal;
	
	private int				m_curEnergy;
	private int				m_tarEnergy;
	
	private int				m_curSkill;
	private int				m_tarSkill;
	
	private int				m_curCategory;
	private int				m_tarCategory;
	
	private List<GameObject> m_objList = new List<GameObject>();
	
	private string m_reqCoupon;
	
	void Awake()
	{
		labelPointDesc.gameObject.SetActive(false);
	}
	
	void Start()
	{
	}
	
	void Update()
	{
		if (m_curGold > m_tarGold)
		{
			labelGold.text = ZGameApp.Player.gold.ToString();
		}
		else if (m_curGold < m_tarGold)
		{
		}
		
		if (m_curEnergy > m_tarEnergy)
		{
			labelEnergy.text = ZGameApp.Player.paidEnergy.ToString();
		}
		else if (m_curEnergy < m_tarEnergy)
		{
		}
		
		if (m_curSkill > m_tarSkill)
		{
			labelSkill.text = ZGameApp.Player.skillpoint.ToString();
		}
	}
	
	void OnEnable()
	{
		m_curGold			= ZGameApp.Player.gold;
		m_tarGold			= ZGameApp.Player.gold;
		m_curCrystal		= ZGameApp.Player.crystal;
		m_tarCrystal		= ZGameApp.Player.crystal;
		m_curEnergy			= ZGameApp.Player.paidEnergy;
		m_tarEnergy			= ZGameApp.Player.paidEnergy;
		m_curSkill			= ZGameApp.Player.skillpoint;
		m_tarSkill			= ZGameApp.Player.skillpoint;

		labelCrystal.text	= string.Format("{0:N0}", ZGameApp.Player.crystal);
		labelGold.text		= string.Format("{0:N0}", ZGameApp.Player.gold);
		labelEnergy.text	= string.Format("{0:N0}", ZGameApp.Player.paidEnergy);
		labelSkill.text		= string.Format("{0:N0}", ZGameApp.Player.skillpoint);
		
		if (m_tarCategory != m_curCategory)
		{
			switch(m_tarCategory)
			{
			case 1: checkCrystal.isChecked = true; break;
			case 2: checkGold.isChecked = true; break;
			case 3: checkEnergy.isChecked = true; break;
			}

            m_tarCategory = m_curCategory;
		}
		else if (m_curCategory == 0)
		{
			checkCrystal.isChecked = true;
		}
	}
	
	void OnDisable()
	{
		CancelInvoke();
	}
	
	void OnDestroy()
	{
		StopAllCoroutines();
	}
	
	private void ResetItemList()
	{
		foreach (GameObject go in m_objList)
		{
			Destroy(go);
		}
		m_objList.Clear();
		
		itemGrid.Reposition();
	}
	
	public void OpenCategory(int type)
	{
		m_tarCategory = type;
	}
	
	private void OnButtonCrystal(bool bChecked)
	{
		if (bChecked)
		{
			ResetItemList();
			
			m_curCategory = 1;
			m_tarCategory = 1;
			
			Invoke("UpdateItemList", 0.1f);
		}
	}
	
	private void OnButtonGold(bool bChecked)
	{
		if (bChecked)
		{
			ResetItemList();
			
			m_curCategory = 2;
			m_tarCategory = 2;
			
			Invoke("UpdateItemList", 0.1f);
		}
	}
	
	private void OnButtonEnergy(bool bChecked)
	{
		if (bChecked)
		{
			ResetItemList();
			
			m_curCategory = 3;
			m_tarCategory = 3;
			
			Invoke("UpdateItemList", 0.1f);
		}
	}

    private void OnButtonSkillPoint(bool bChecked)
    {
        if (bChecked)
        {
            ResetItemList();

            m_curCategory = 4;
            m_tarCategory = 4;

            Invoke("UpdateItemList", 0.1f);
            labelPointDesc.text = string.Format("구입 가능 포인트 : [FFAA00]{0}", 30 - ZGameApp.Player.paidSkillPoint);
        }

        labelPointDesc.gameObject.SetActive(bChecked);
    }

	private void OnButtonCoupon(bool bChecked)
	{
		if (bChecked)
		{
			m_tarCategory = 5;
			
			foreach (UIInput input in inputCoupon)
			{
				input.text = string.Empty;
			}
			
			ResetItemList();
			itemGrid.gameObject.SetActive(false);
			couponObj.SetActive(true);
		}
		else
		{
			itemGrid.gameObject.SetActive(true);
			couponObj.SetActive(false);
		}
	}
	
    private void OnCouponAccept()
    {
        bool passed = true;
        string coupon = string.Empty;
        foreach (UIInput input in inputCoupon)
        {
            coupon += input.text;
			
            if (input.text.Length == 0)
            {
                passed = false;
                break;
            }
        }

        if (!passed)
        {
            XMainManager.instance.MessageBox("쿠번 번호를 입력해 주세요.", "확인", null, null);
            return;
        }

        if (this.inputCoupon[0].text.ToUpper() == "STUM")
        {
            XMainManager.instance.PushWait(this.gameObject, "RecommanderRequestURL");

            coupon = coupon.ToUpper();
            m_reqCoupon = coupon;
			
            Dictionary<string, string> form = new Dictionary<string, string>();
            form.Add("key", coupon);
            StartCoroutine(ZGameNet.ReqServer(ZGameURL.RecommanderRequestURL, form, OnNetRecommendCoupon));
        }
        else
        {
            XMainManager.instance.PushWait(this.gameObject, "CouponURL");

            coupon = coupon.ToUpper();
            m_reqCoupon = coupon;
			
            Dictionary<string, string> form = new Dictionary<string, string>();
            form.Add("couponid", coupon);
            StartCoroutine(ZGameNet.ReqServer(ZGameURL.CouponURL, form, OnNetShopCoupon));
        }
    }
	
	private void OnShopItemClick(ZShopItem shopItem)
    {
        if (shopItem != null)
        {
            if (m_curCategory == 1)
            {
                this.purchaseGoogleObj.SetActive(true);
                this.purchaseGoogleObj.GetComponent<XShopItemGooglePurchase>().InitPurchaseInfo(shopItem, OnGoogleItem);
            }
            else if (m_curCategory == 4)
            {
                if ((ZGameApp.Player.paidSkillPoint + shopItem.quantity) > 30)
                {
                    string reason = "스킬포인트는 총30개 까지만 구입가능합니다\n\n" +
						"총구입 포인트 : " + ZGameApp.Player.paidSkillPoint + 
						"\n구입가능 포인트 : " + (30 - ZGameApp.Player.paidSkillPoint).ToString();
                    XMainManager.instance.MessageBox(reason, "확인", null, null);
                }
                else
                {
                    this.purchasePublicObj.SetActive(true);
                    this.purchasePublicObj.GetComponent<XShopItemPurchase>().InitPurchaseInfo(shopItem, OnPurchaseItem);
                }
            }
            else
            {
                this.purchasePublicObj.SetActive(true);
                this.purchasePublicObj.GetComponent<XShopItemPurchase>().InitPurchaseInfo(shopItem, OnPurchaseItem);
            }
        }
    }
	
	private void OnGoogleItem(int  itemCount, string error)
    {
        if (error == null)
        {
            XMainManager.instance.MessageBox("아이템 구입이 완료되었습니다.", "확인", null, null);
            PlayCrystalEffect(itemCount, ZGameApp.Player.crystal);
        }
        else
        {
            XMainManager.instance.PlaySound(XMainManager.SND.WARNING);
            XMainManager.instance.MessageBox(error, "확인", null, null);
        }
	}
	
	private void OnPurchaseItem(int productID, string error)
	{
		if (error == null)
		{
			XMainManager.instance.PushWait(gameObject, string.Empty);
			Dictionary<string, string> form = new Dictionary<string, string>();
			form.Add("productid", productID.ToString());
			StartCoroutine(ZGameNet.ReqServer(ZGameURL.ShopPurchaseURL, form, OnNetShopPurchase));
		}
		else
		{
			XMainManager.instance.PlaySound(XMainManager.SND.WARNING);
			
			if (productID == 0)
			{
				ZNativeSDK.ShowToast(error, true);
			}
			else
			{
				XMainManager.instance.MessageBox(error, "확인", null, null);
			}
		}
	}
	
	private void UpdateItemList()
	{
        Dictionary<int, ZShopItem>.Enumerator it = ZShopItem.GetEnumerator();
        while (it.MoveNext())
        {
            if (it.Current.Value.category == m_curCategory)
            {
                GameObject obj = Instantiate(shopItemPrefab, Vector3.zero, Quaternion.identity) as GameObject;
                obj.transform.parent = itemGrid.gameObject.transform;
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localScale = Vector3.one;
                obj.GetComponent<XShopItem>().InitShopItem(it.Current.Value, OnShopItemClick);
                m_objList.Add(obj);
            }
        }
		
		itemGrid.Reposition();
	}
	
	private void UpdateCrystal()
	{
		int diff = Mathf.Abs(m_curCrystal - m_tarCrystal);
		if (diff == 0)
		{
			labelCrystal.text = string.Format("{0:N0}", m_tarCrystal);
			CancelInvoke("UpdateCrystal");
			return;
		}
		
		int cnt = 1;
		if (diff >= 500)	cnt = 200;
		else if (diff >= 200)	cnt = 100;
		else if (diff >= 100)	cnt = 50;
		else if (diff >= 50)	cnt = 20;
		else if (diff >= 20)	cnt = 10;
		else if (diff >= 10)	cnt = 2;

		cnt = (cnt > diff)?diff:cnt;
		
		if (m_curCrystal > m_tarCrystal)
		{
			m_curCrystal -= cnt;
		}
		else if (m_curCrystal < m_tarCrystal)
		{
			m_curCrystal += cnt;
		}
		
		labelCrystal.text = string.Format("{0:N0}", m_curCrystal);
	}
	
	private void UpdateGold()
	{
		int diff = Mathf.Abs(m_curGold - m_tarGold);
		if (diff == 0)
		{
			labelGold.text = string.Format("{0:N0}", m_tarGold);
			CancelInvoke("UpdateGold");
			return;
		}
		
		int cnt = 1;
		if (diff >= 50000)	cnt = 20000;
		else if (diff >= 10000)	cnt = 5000;
		else if (diff >= 5000)	cnt = 2000;
		else if (diff >= 2000)	cnt = 1000;
		else if (diff >= 1000)	cnt = 500;
		else if (diff >= 500)	cnt = 200;
		else if (diff >= 100)	cnt = 50;
		else if (diff >= 50)	cnt = 20;
		else if (diff >= 10)	cnt = 5;

		cnt = (cnt > diff)?diff:cnt;
		
		if (m_curGold > m_tarGold)
		{
			m_curGold -= cnt;
		}
		else if (m_curGold < m_tarGold)
		{
			m_curGold += cnt;
		}
		
		labelGold.text = string.Format("{0:N0}", m_curGold);
	}
	
	private void UpdateEnergy()
	{
		int diff = Mathf.Abs(m_curEnergy - m_tarEnergy);
		if (diff == 0)
		{
			labelEnergy.text = string.Format("{0:N0}", m_tarEnergy);
			CancelInvoke("UpdateEnergy");
			return;
		}
		
		int cnt = 1;
		if (diff >= 100)	cnt = 50;
		else if (diff >= 50)	cnt = 20;
		else if (diff >= 20)	cnt = 10;
		else if (diff >= 10)	cnt = 2;

		cnt = (cnt > diff)?diff:cnt;
		
		if (m_curEnergy > m_tarEnergy)
		{
			m_curEnergy -= cnt;
		}
		else if (m_curEnergy < m_tarEnergy)
		{
			m_curEnergy += cnt;
		}
		
		labelEnergy.text = string.Format("{0:N0}", m_curEnergy);
	}
	
	private void UpdateSkillPoint()
	{
		int diff = Mathf.Abs(m_curSkill - m_tarSkill);
		if (diff == 0)
		{
			labelSkill.text = string.Format("{0:N0}", m_tarSkill);
			CancelInvoke("UpdateSkillPoint");
			return;
		}
		
		int cnt = 1;
		if (diff >= 10)				cnt = 5;
		else if (diff >= 5)			cnt = 2;
		
		cnt = (cnt > diff)?diff:cnt;
		
		if (m_curSkill > m_tarSkill)
		{
			m_curSkill -= cnt;
		}
		else if (m_curSkill < m_tarSkill)
		{
			m_curSkill += cnt;
		}
		
		labelSkill.text = string.Format("{0:N0}", m_curSkill);
	}
	
	private void OnCouponSubmit(string text)
	{
		string removeSpace = text.Replace(" ", string.Empty);
		string newText = removeSpace.Replace("-", string.Empty);
		
		char[] charArray = newText.ToCharArray();
		if (charArray.Length > 4)
		{
			int index = 0;
			int count = 0;
			foreach (UIInput input in inputCoupon)
			{
				input.text = string.Empty;
			}
			
			foreach (char letter in charArray)
			{
				if (index < 4)
				{
					inputCoupon[index].text += letter;
					
					if (++count >= 4)
					{
						index++;
						count  = 0;
					}
				}
			}
		}		
	}
	
	public void PlayGoldEffect(int preNum, int newNum)
	{
		m_curGold = preNum;
		m_tarGold = newNum;
		
		if (preNum != newNum)
		{
			goldObj.GetComponent<TweenScale>().Reset();
			goldObj.GetComponent<TweenScale>().Play(true);
			InvokeRepeating("UpdateGold", 0.0f, 0.1f);
		}		
	}
	
	public void PlayEnergyEffect(int preNum, int newNum)
	{
		m_curEnergy = preNum;
		m_tarEnergy = newNum;
		
		if (preNum != newNum)
		{
			energyObj.GetComponent<TweenScale>().Reset();
			energyObj.GetComponent<TweenScale>().Play(true);
			InvokeRepeating("UpdateEnergy", 0.0f, 0.1f);
		}		
	}
	
	public void PlayCrystalEffect(int preNum, int newNum)
	{
		m_curCrystal = preNum;
		m_tarCrystal = newNum;
		
		if (preNum != newNum)
		{
			crystalObj.GetComponent<TweenScale>().Reset();
			crystalObj.GetComponent<TweenScale>().Play(true);
			InvokeRepeating("UpdateCrystal", 0.0f, 0.1f);
		}		
	}
	
	public void PlaySkillPointEffect(int preNum, int newNum)
	{
		m_curSkill = preNum;
		m_tarSkill = newNum;
		
		if (preNum != newNum)
		{
			skillObj.GetComponent<TweenScale>().Reset();
			skillObj.GetComponent<TweenScale>().Play(true);
			InvokeRepeating("UpdateSkillPoint", 0.0f, 0.15f);
		}
	}
	
	private void OnNetRecommendCoupon(int result, JsonData jsonData)
	{
		XMainManager.instance.PopWait(this.gameObject, "RecommanderRequestURL");
		
		switch (result)
		{
		case ZGameNet.ZERROR_NONE:
			{
				try
				{
					int status = int.Parse(jsonData["status"].ToString());
					switch (status)
					{
					case 0: // unused recommanderKey
						{
							int recommanderUid = int.Parse(jsonData["recommander"][0].ToString());
							string nickname = jsonData["recommander"][1].ToString();
							
							this.recommendRegObj.SetActive(true);
							this.recommendRegObj.GetComponent<XRecommendRegiste>().InitPanel(recommanderUid, nickname, m_reqCoupon);

						}break;
					case 1: 
						{
							XMainManager.instance.PlaySound(XMainManager.SND.WARNING);
							XMainManager.instance.MessageBox("추천인 등록을 위한 쿠폰입니다.\n이미 추천인을 등록하셨기 때문에 더이상 등록할 수 없습니다.", "확인", null, null);
						}break;
					case 2: 
						{
							XMainManager.instance.PlaySound(XMainManager.SND.WARNING);
							XMainManager.instance.MessageBox("자신이 발급한 추천인 쿠폰은 등록할 수 없습니다.", "확인", null, null);
						}break;
					default: // wrong key
						{
							XMainManager.instance.PlaySound(XMainManager.SND.WARNING);
							XMainManager.instance.MessageBox("유효하지 않은 번호입니다.", "확인", null, null);
						}break;
					}
				}
				catch (KeyNotFoundException e)
				{
					Debug.LogException(e);
					#if UNITY_ANDROID
					ZNativeSDK.ShowAlert("STUM", e.ToString(), "확인", null);
					#endif
				}
			}break;
		default:
			{
				XMainManager.instance.PlaySound(XMainManager.SND.WARNING);
				XMainManager.instance.MessageBox("유효하지 않은 번호입니다.", "확인", null, null);
			}break;
		}

		m_reqCoupon = string.Empty;
	}
	
	private void OnNetShopCoupon(int result, JsonData jsonData)
	{
		XMainManager.instance.PopWait(this.gameObject, "CouponURL");
		
		switch (result)
		{
		case ZGameNet.ZERROR_NONE:
			{
				try
				{
					int status = int.Parse(jsonData["use"].ToString());
					switch(status)
					{
					case 0:
						{
							XMainManager.instance.PlaySound(XMainManager.SND.ITEM_BUY);
							
							string strItems	= "\n";
							int preCrystal	= ZGameApp.Player.crystal;
							int preEnergy	= ZGameApp.Player.paidEnergy;
							int preGold		= ZGameApp.Player.gold;
							
							ZGameApp.Player.ItemReset();
							
							for (int i = 0; i < jsonData["items"].Count; i++)
							{
								ZGameApp.Player.AddItem(
                                    int.Parse(jsonData["items"][i][0].ToString()),
                                    int.Parse(jsonData["items"][i][1].ToString()));
							}
							
							if (preCrystal != ZGameApp.Player.crystal)
							{
								strItems += string.Format("\n크리스탈 : +{0:N0}",
                                                        (ZGameApp.Player.crystal - preCrystal));
							}
							
							if (preEnergy != ZGameApp.Player.paidEnergy)
							{
								strItems += string.Format("\n에너지드링크 : +{0:N0}",
                                                        (ZGameApp.Player.paidEnergy - preEnergy));
							}
							
							if (preGold != ZGameApp.Player.gold)
							{
								strItems += string.Format("\n골드 : +{0:N0}",
                                                        (ZGameApp.Player.gold - preGold));
							}
							
							PlayCrystalEffect(preCrystal, ZGameApp.Player.crystal);
							PlayEnergyEffect(preEnergy, ZGameApp.Player.paidEnergy);
							PlayGoldEffect(preGold, ZGameApp.Player.gold);
							
							foreach (UIInput input in inputCoupon)
							{
								input.text = string.Empty;
							}
							
							XMainManager.instance.MessageBox("쿠폰이 등록되었습니다." + strItems, "확인", null, null);

						}break;
					case 1:
						{
							XMainManager.instance.PlaySound(XMainManager.SND.WARNING);
							XMainManager.instance.MessageBox("이미 등록된 번호입니다.", "확인", null, null);
						}break;
					case 2:
						{
							XMainManager.instance.PlaySound(XMainManager.SND.WARNING);
							XMainManager.instance.MessageBox("기간이 만료된 번호입니다.", "확인", null, null);
						}break;
					case 3:
						{
							XMainManager.instance.PlaySound(XMainManager.SND.WARNING);
							XMainManager.instance.MessageBox("사용횟수가 만료된 번호입니다.", "확인", null, null);
						}break;
					case 4:
						{
							XMainManager.instance.PlaySound(XMainManager.SND.WARNING);
							XMainManager.instance.MessageBox("휴대폰 번호인증 후에 사용하시기 바랍니다.", "확인", null, null);
						}break;
					default:
						{
							XMainManager.instance.PlaySound(XMainManager.SND.WARNING);
							XMainManager.instance.MessageBox("유효하지 않은 번호입니다.", "확인", null, null);
						}break;
					}
				}
				catch (KeyNotFoundException e)
				{
					Debug.LogException(e);
					#if UNITY_ANDROID
					ZNativeSDK.ShowAlert("STUM", e.ToString(), "확인", null);
					#endif
				}
			}break;
		default:
			{
				XMainManager.instance.PlaySound(XMainManager.SND.WARNING);
				XMainManager.instance.MessageBox("유효하지 않은 번호입니다.", "확인", null, null);
			}break;
		}

		m_reqCoupon = string.Empty;
	}
	
	private void OnNetShopPurchase(int result, JsonData jsonData)
	{
		XMainManager.instance.PopWait(gameObject, string.Empty);
		
		switch (result)
		{
		case 0:
			{
				XMainManager.instance.PlaySound(XMainManager.SND.ITEM_BUY);
				
				try
				{
					int preCrystal		= ZGameApp.Player.crystal;
					int preEnergy		= ZGameApp.Player.paidEnergy;
					int preGold			= ZGameApp.Player.gold;
					int preSkillpoint	= ZGameApp.Player.skillpoint;
					ZGameApp.Player.ItemReset();
					
					for (int i = 0; i < jsonData["items"].Count; i++)
					{
						ZGameApp.Player.AddItem(
                            int.Parse(jsonData["items"][i][0].ToString()),
                            int.Parse(jsonData["items"][i][1].ToString()));
					}
					
					ZGameApp.Player.skillpoint			= int.Parse(jsonData["skillpoint"][0].ToString());
					ZGameApp.Player.paidSkillPoint		= int.Parse(jsonData["skillpoint"][1].ToString());
					
					PlayCrystalEffect(preCrystal, ZGameApp.Player.crystal);
					PlayEnergyEffect(preEnergy, ZGameApp.Player.paidEnergy);
					PlayGoldEffect(preGold, ZGameApp.Player.gold);
					PlaySkillPointEffect(preSkillpoint, ZGameApp.Player.skillpoint);
					
					labelPointDesc.text = string.Format("구입 가능 포인트 : [FFAA00]{0}", 30 - ZGameApp.Player.paidSkillPoint);
					
					XMainManager.instance.MessageBox("아이템 구입이 완료되었습니다.", "확인", null, null);
					
				}
				catch (KeyNotFoundException e)
				{
					Debug.LogException(e);
				}
			}break;
		default:
			{
				XMainManager.instance.PlaySound(XMainManager.SND.WARNING);
				XMainManager.instance.MessageBox("아이템을 구입할 수 없습니다.", "확인", null, null);
			}break;
		}
	}
}
