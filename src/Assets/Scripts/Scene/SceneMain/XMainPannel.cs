/*
 * Runs the main menu frame: the Escape key and the sliding option panel. m_bOption records whether
 * the option view is open or opening. OnOptionToggle flips it and plays a sound, and
 * OnTweenComplete then uses it to hide either the main widgets or the option panel. Escape is
 * ignored while the manager's input wait is active. With options open it slides them back; when
 * the play panel is also closed, it asks to log out in admin mode or to quit otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

public class XMainPannel : MonoBehaviour
{
	public XMainManager mainManager;

	public GameObject optionPannel;
	public GameObject categoryPannel;
	public GameObject listPannel;
	public GameObject topInfoObj;

	public AudioClip openSound;
	public AudioClip closeSound;

	/// <summary>
	/// True from the moment options start opening until they start closing; OnTweenComplete and
	/// OnEnable read it.
	/// </summary>
	bool m_bOption = false;
	
	void Awake()
	{
		optionPannel.SetActive(false);	
	}

    void Start()
	{
	
	}
	
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) && !XMainManager.instance.inputWait.isWait)
		{
			if (m_bOption == true) 
			{
                // Plays the slide backwards before toggling, so the flag is already false when
                // OnTweenComplete runs.
                GetComponent<TweenPosition>().Play( false );
				OnOptionToggle();
			}
			else if (mainManager.playPanel.activeSelf == false) 
			{
				if(ZGameApp.bAdminMode) 
				{
					XMainManager.instance.MessageBox("로그인 화면으로 나가시겠습니까?", 
						"확인", 
						"취소", 
						OnMsgBoxLogoutEvent);
				} 
				else 
				{
					XMainManager.instance.MessageBox("게임을 종료하시겠습니까?", 
						"확인", 
						"취소", 
						OnMsgBoxExitEvent);
				}
			}
		}
	}

	void OnEnable()
	{
		if( m_bOption )
		{
			// Re-shows the option contents when the panel returns while options were open.
			optionPannel.GetComponent<XOptionPannel>().OnShowContents();
		}
	}

	void OnMsgBoxLogoutEvent(bool bOK)
	{
		if (bOK == true) 
		{
			Dictionary<string, string> param = new Dictionary<string,string>() {
				{ "useruid",	ZGameApp.Player.uid.ToString() }
			};
			// OnNetLogout logs out whatever result the server returns.
			StartCoroutine(ZGameNet.ReqServer(ZGameURL.LogoutURL, param, OnNetLogout));
		}
	}
	
	void OnMsgBoxExitEvent(bool bOK)
	{
		if (bOK == true) 
		{
            // Quits after half a second through Invoke by name, so AppQuit must keep its name.
            Invoke("AppQuit", 0.5f);
		}
	}

    void AppQuit()
    {
        Application.Quit();
    }
	
	void OnOptionShop()
	{
		optionPannel.SetActive(true);
		optionPannel.GetComponent<XOptionPannel>().OpenStore();
		m_bOption = true;
	}
	
	void OnOptionShopCrystal()
	{
		optionPannel.SetActive(true);
		// The store type is set before OpenStore; the three shortcuts pass 1, 2 and 3, while
		// OnOptionShop sets none.
		optionPannel.GetComponent<XOptionPannel>().OpenStoreType(1);
		optionPannel.GetComponent<XOptionPannel>().OpenStore();
		m_bOption = true;
	}
	
	void OnOptionShopGold()
	{
		optionPannel.SetActive(true);
		optionPannel.GetComponent<XOptionPannel>().OpenStoreType(2);
		optionPannel.GetComponent<XOptionPannel>().OpenStore();
		m_bOption = true;
	}
	
	void OnOptionShopEnergy()
	{
		optionPannel.SetActive(true);
		optionPannel.GetComponent<XOptionPannel>().OpenStoreType(3);
		optionPannel.GetComponent<XOptionPannel>().OpenStore();
		m_bOption = true;
	}

	void OnOptionTutorial()
	{
		optionPannel.SetActive(true);
		optionPannel.GetComponent<XOptionPannel>().OpenTutorial();
		m_bOption = true;
	}
		
	/// <summary>
	/// Closing restores the main widgets at once; opening activates the option panel here, and the
	/// main widgets are hidden only when the tween completes.
	/// </summary>
	void OnOptionToggle()
	{
		if (m_bOption)
		{
			categoryPannel.SetActive(true);
			listPannel.SetActive(true);
			topInfoObj.SetActive(true);

            NGUITools.PlaySound(closeSound);
			m_bOption = false;
		}
		else
		{
			optionPannel.SetActive(true);
            NGUITools.PlaySound(openSound);
			m_bOption = true;
		}
	}

	/// <summary>
	/// Runs after the slide: open hides the main widgets and shows the option contents, closed
	/// deactivates the option panel.
	/// </summary>
	void OnTweenComplete()
	{
		if (m_bOption)
		{
			categoryPannel.SetActive(false);
			listPannel.SetActive(false);
			topInfoObj.SetActive(false);
			optionPannel.GetComponent<XOptionPannel>().OnShowContents();
		}
		else
		{
			optionPannel.SetActive(false);
		}
	}
	
	void OnNetLogout(int result, LitJson.JsonData data) 
	{
		ZGameApp.Logout();
	}

}
