using UnityEngine;

// 메인 화면의 옵션 패널: 메뉴(상점, 튜토리얼 버튼)와 상점, 튜토리얼 화면
public class XOptionPannel : MonoBehaviour
{
	public GameObject contentsObj;
	public GameObject storeObj;
	public GameObject tutorialObj;

	/// <summary>
	/// Every sub-view is hidden on close, so a reopened panel shows nothing until OnShowContents
	/// runs.
	/// </summary>
	void OnDisable()
	{
		contentsObj.SetActive(false);
		storeObj.SetActive(false);
		tutorialObj.SetActive(false);
	}

	// 패널이 다 열린 뒤 메뉴를 보인다
	public void OnShowContents()
	{
		contentsObj.SetActive(true);
	}

	/// <summary>
	/// Store and tutorial never show together; each opener hides the other.
	/// </summary>
	public void OpenStore()
	{
		tutorialObj.SetActive(false);
		storeObj.SetActive(true);
	}

	// 상점이 열릴 탭 (1 크리스탈, 2 골드, 3 에너지): XOptionStore.OpenCategory
	public void OpenStoreType(int type)
	{
		storeObj.GetComponent<XOptionStore>().OpenCategory(type);
	}

	public void OpenTutorial()
	{
		storeObj.SetActive(false);
		tutorialObj.SetActive(true);
	}
}
