/*
 * Shows the main screen header: crystal, gold, paid energy, a new notice and mail badge, five free
 * energy icons and a recharge countdown. While a session exists the countdown ticks once a second
 * through InvokeRepeating. At 00:00 it stops, and if free energy is below the slot count it asks
 * the server for fresh energy data. The reply updates the player, fires the static
 * energyChargeEvent when free energy changed, and restarts the tick on every result path.
 * Disabling or pausing cancels the tick.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;



public class XMainTopInfo : MonoBehaviour {

	public UILabel lableCrystal;
	public UILabel labelGold;
	public UILabel labelEnergyCount;
	public UILabel labelRemainTime;
	public GameObject newMailObj;
	public UILabel labelNewMail;
	public GameObject chargeTimeObj;
	public GameObject chargeInfoObj;


	/// <summary>
	/// Reset to null in Awake and OnDestroy, so subscribers must attach after this object wakes.
	/// </summary>
	public static System.Action energyChargeEvent = null;

	public UISprite[] objEnergy = new UISprite[5];

	void Awake() {
		energyChargeEvent = null;
		newMailObj.SetActive(false);
	}

	void Start() {
		
	}

	void Update() {
		
	}

	void OnEnable() {
		if (ZGameApp.IsSessionCookieSet == true) {

			// Verified players see the countdown, others see the charge info object instead.
			if (ZGameApp.Player.isPhoneVerify == true) {
				chargeTimeObj.SetActive(true);
				chargeInfoObj.SetActive(false);
			} else {
				chargeTimeObj.SetActive(false);
				chargeInfoObj.SetActive(true);
			}
			
			UpdateInfo();
			// First tick after 0.1 seconds, then every second.
			InvokeRepeating("UpdateEnergyTime", 0.1f, 1.0f);
		}
	}

	void OnDisable() {
		CancelInvoke("UpdateEnergyTime");
		StopCoroutine("ReqEnergyInfo");
	}

	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus == true) {
			CancelInvoke("UpdateEnergyTime");
			StopCoroutine("ReqEnergyInfo");
		} else {
			if (ZGameApp.IsSessionCookieSet == true) {
				InvokeRepeating("UpdateEnergyTime", 0.1f, 1.0f);
			}
		}
	}

	void OnDestroy() {
		energyChargeEvent = null;
		CancelInvoke();
		StopAllCoroutines();
	}

	public void UpdateInfo() {
		// N0 adds group separators with no decimals; in an English culture 12345 shows as 12,345.
		lableCrystal.text = string.Format("{0:N0}", ZGameApp.Player.crystal);
		labelGold.text = string.Format("{0:N0}", ZGameApp.Player.gold);
		labelEnergyCount.text = string.Format("{0:N0}", ZGameApp.Player.paidEnergy);

		int newNotice = ZNoticeBox.GetNewCount();
		int newMail = ZMailBox.GetNewCount();

		// The badge shows the sum of new notices and mails, e.g. 2 and 3 show 5, and hides at
		// zero.
		if ((newNotice + newMail) > 0) {
			newMailObj.SetActive(true);
			labelNewMail.text = (newNotice + newMail).ToString();
		} else {
			newMailObj.SetActive(false);
		}

		UpdateEnergyInfo();
	}

	void UpdateEnergyInfo() {
		// Icon i is enabled when free energy exceeds i, so 3 free energy lights the first three
		// icons and values over 5 light all five.
		objEnergy[0].enabled = (ZGameApp.Player.freeEnergy > 0);
		objEnergy[1].enabled = (ZGameApp.Player.freeEnergy > 1);
		objEnergy[2].enabled = (ZGameApp.Player.freeEnergy > 2);
		objEnergy[3].enabled = (ZGameApp.Player.freeEnergy > 3);
		objEnergy[4].enabled = (ZGameApp.Player.freeEnergy > 4);
	}

	void UpdateEnergyTime() {
		if (ZGameApp.Player.isPhoneVerify == true) {

			int totalMinute;
			int totalSecond;
			ZGameApp.Player.GetRemainTime(out totalMinute, out totalSecond);

			// Each part is padded to two digits; 5 minutes 7 seconds shows as 05:07.
			labelRemainTime.text = string.Format("{0:D2}:{1:D2}", totalMinute, totalSecond);

			if (totalMinute == 0 && totalSecond == 0) {
				// The tick stops at 00:00 whether or not a request follows; only the energy reply
				// restarts it.
				CancelInvoke("UpdateEnergyTime");
				if (ZGameApp.Player.freeEnergy < ZGameApp.Player.freeSlotCount) {
					ReqEnergyInfo();
				}
			}
		} else {
			CancelInvoke("UpdateEnergyTime");
		}
	}

	void ReqEnergyInfo() {
		Dictionary<string, string> param = new Dictionary<string, string>() {
			{ "useruid",	ZGameApp.Player.uid.ToString()	}
		};
		StartCoroutine(ZGameNet.ReqServer(ZGameURL.EnergyInfoURL, param, OnNetEnergy));
	}

	void OnNetEnergy(int result, JsonData jsonData) {
		switch (result) {
			case ZGameNet.ZERROR_NONE: {
					try {
						int oldEnergy = ZGameApp.Player.freeEnergy;
						// The user array is read by position: 0 free energy, 1 charge time, 2 full
						// time; null times leave the player's times unchanged.
						ZGameApp.Player.freeEnergy = int.Parse(jsonData["user"][0].ToString());

						if (jsonData["user"][1] != null)
							ZGameApp.Player.SetChargeTime(jsonData["user"][1].ToString());
						if (jsonData["user"][2] != null)
							ZGameApp.Player.SetFullTime(jsonData["user"][2].ToString());

						UpdateEnergyInfo();

						if (oldEnergy != ZGameApp.Player.freeEnergy) {
							if (energyChargeEvent != null)
								energyChargeEvent();
						}
						// Restarted after 0.5 seconds on every path, since UpdateEnergyTime
						// cancelled itself before the request.
						InvokeRepeating("UpdateEnergyTime", 0.5f, 1.0f);
					} catch (KeyNotFoundException e) {
						Debug.LogException(e);
						InvokeRepeating("UpdateEnergyTime", 0.5f, 1.0f);
					}
					break;
				}
			default: {
					InvokeRepeating("UpdateEnergyTime", 0.5f, 1.0f);
					break;
				}
		}
	}

}
