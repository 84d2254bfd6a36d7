/*
 * Pages through tutorial panels one at a time, showing the left and right buttons only when an
 * earlier or later page exists.
 */
using UnityEngine;

public class XOptionTutorial : MonoBehaviour {

	public GameObject buttonLeft;
	public GameObject buttonRight;

	public GameObject[] tutorialInfo;

	int m_curPage = 0;

	void Awake()
	{
	}
	
	void Start()
	{
	}
	
	void Update()
	{
	}

	void OnEnable()
	{
		// Each enable restarts at page 0 and hides whichever page was last shown.
		ShowTutorial(0);
	}

	void OnDisable()
	{
	}

	void ShowTutorial(int page)
	{
		// Out-of-range requests are ignored, so paging past either end does nothing.
		if (page >= 0 && page < tutorialInfo.Length)
		{
			tutorialInfo[m_curPage].SetActive(false);
			tutorialInfo[page].SetActive(true);
			m_curPage = page;

			// button display
			buttonLeft.SetActive(m_curPage > 0);
			buttonRight.SetActive(m_curPage < (tutorialInfo.Length - 1));
		}
	}

	void OnNextPage()
	{
		ShowTutorial(m_curPage + 1);
	}

	void OnPrevPage()
	{
		ShowTutorial(m_curPage - 1);
	}
}
