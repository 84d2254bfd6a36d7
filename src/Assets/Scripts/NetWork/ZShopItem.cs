/*
 * Keeps every shop item in one static table keyed by product ID. GetCrystalProducts gathers the
 * IDs of the category 1 items as strings, in the table's enumeration order.
 */
using System.Collections.Generic;

public class ZShopItem
{
	public int category;		// 1 크리스탈, 2 골드, 3 에너지, 4 스킬포인트
	public int productID;
	public int quantity;
	public int priceWon;
	public float priceDollar;
	public int priceCrystal;
	public int priceGold;
	public int itemID;
	public int saleID;

	static Dictionary<int, ZShopItem> s_itemDic = new Dictionary<int, ZShopItem>();

	public static void Clear()
	{
		s_itemDic.Clear();
	}

	public static void Add(ZShopItem item)
	{
		// An item whose product ID is already present replaces the old entry; the indexer does not
		// throw as Dictionary.Add would.
		s_itemDic[item.productID] = item;
	}

	public static Dictionary<int, ZShopItem>.Enumerator GetEnumerator()
	{
		return s_itemDic.GetEnumerator();
	}

	// 구글 결제 상품 (크리스탈)
	public static string[] GetCrystalProducts()
	{
		List<string> products = new List<string>();
		foreach (KeyValuePair<int, ZShopItem> pair in s_itemDic)
		{
			if (pair.Value.category == 1)
				products.Add(pair.Value.productID.ToString());
		}
		return products.ToArray();
	}
}
