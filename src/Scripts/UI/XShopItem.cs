/*
 * Shows one shop entry: InitShopItem stores the item and a click callback, then fills the
 * quantity, sale and price labels and hides the icons that don't fit the item's category. A later
 * click hands the stored item back through that callback.
 */
using UnityEngine;

public class XShopItem : MonoBehaviour {

	public UILabel labelCount;
	public UILabel labelDesc;
	public UILabel labelPrice;
	public UILabel labelCost;

	public UISprite spriteCost;
	public UISprite spriteCrystalIcon;
	public UISprite spriteEnergyIcon;
	public UISprite spriteGoldIcon;
	public UISprite spriteSkillPointIcon;

	private ZShopItem m_shopItem;
	private System.Action< ZShopItem > m_clickEventHandle;

	// Use this for initialization
	void Awake () 
	{
	}
	
	void Start () {
	
	}

	// Update is called once per frame
	void Update () {
	
	}

	private void OnClick()
	{
		// A click before InitShopItem, or with a null handler, does nothing.
		if( m_clickEventHandle != null && m_shopItem != null )
		{
			m_clickEventHandle( m_shopItem );
		}
	}

	public void InitShopItem( ZShopItem shopItem, System.Action< ZShopItem > eventHandle )
	{
		m_shopItem = shopItem;
		m_clickEventHandle = eventHandle;

		// N0 adds digit grouping with no decimals, so a quantity of 1500 shows as "x 1,500" under
		// a comma-grouping culture.
		labelCount.text = string.Format( "x {0:N0}", m_shopItem.quantity );

		ZSaleTable saleTable = ZSaleTable.Find( shopItem.saleID );
		if( saleTable != null )
		{
			// A sale with quantity 20 shows "20%" over its name; a zero or negative quantity, or
			// no sale found for the ID, leaves the description blank.
			if( saleTable.quantity > 0 )
			{
				labelDesc.text = string.Format( "{0}%\n{1}", saleTable.quantity, saleTable.saleName );
			}
			else
			{
				labelDesc.text = string.Empty;
			}
		}
		else
		{
			labelDesc.text = string.Empty;
		}

		// Each case only disables elements and none re-enables them, so reusing this object for a
		// different category keeps earlier hidden parts hidden.
		switch( shopItem.category )
		{
		case 1:	// real money
			labelPrice.text = string.Format( "{0:N0}원", m_shopItem.priceWon );
			spriteCost.enabled = false;
			labelCost.enabled = false;
			spriteEnergyIcon.enabled = false;
			spriteGoldIcon.enabled = false;
			spriteSkillPointIcon.enabled = false;
			break;
		// Categories 2, 3 and 4 all show priceCrystal and differ only in which single icon among
		// gold, energy and skill point stays visible.
		case 2:
			labelPrice.enabled = false;
			labelCost.text = m_shopItem.priceCrystal.ToString();
			spriteCrystalIcon.enabled = false;
			spriteEnergyIcon.enabled = false;
			spriteSkillPointIcon.enabled = false;
			break;
		case 3:
			labelPrice.enabled = false;
			labelCost.text = m_shopItem.priceCrystal.ToString();
			spriteCrystalIcon.enabled = false;
			spriteGoldIcon.enabled = false;
			spriteSkillPointIcon.enabled = false;
			break;
		case 4:
			labelPrice.enabled = false;
			labelCost.text = m_shopItem.priceCrystal.ToString();
			spriteCrystalIcon.enabled = false;
			spriteEnergyIcon.enabled = false;
			spriteGoldIcon.enabled = false;
			break;
		// Unknown categories log an error but leave every label and icon enabled as they were.
		default:
			Debug.LogError( "invalid item category" );
			break;
		}
	}
}
