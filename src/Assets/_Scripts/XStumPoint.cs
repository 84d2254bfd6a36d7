/*
 * Shows the player's skill points and bonuses, and sends skill-up and skill-reset requests to the
 * server. OnEnable and each successful reply refresh the labels and plus-button sprites from
 * ZGameApp.Player. Each request pushes a wait entry on inputWait under a key, and its reply
 * handler pops that key first, whatever the result. Replies overwrite the player's points and
 * bonuses from the user array. A skill-up reply then adds the returned skills, while a reset reply
 * rebuilds items and clears skills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class XStumPoint : MonoBehaviour 
{
	public XInputWait inputWait;
	public UILabel textStumPoint;
	public UILabel textGoldBonus;
	public UILabel textExpBonus;
	public UILabel textDecideBonus;
	public UILabel textHPBonus;
	public UILabel textStumTimeBonus;
	public UILabel textStumChargeBonus;
	public UISprite imgPlusGoldButton;
	public UISprite imgPlusExpButton;
	public UISprite imgPlusDecideButton;
	public UISprite imgPlusLifeButton;
	public UISprite imgPlusStumTimeButton;
	public UISprite imgPlusStumChargeButton;
	public XMessageBox messageBox;
	public AudioClip warningSound;

	void Awake()
	{
	}

	void OnEnable()
	{
		UpdateSkillStatus();
	}

	void OnDisable()
	{
	}

	/// <summary>
	/// Activates the shared message box before filling it; callers pass null for the second button
	/// and the handler when showing plain notices.
	/// </summary>
	void MessageBox(string desc, string positiveButton, string negativeButton, Action<bool> eventHandle)
	{
		messageBox.gameObject.SetActive (true);
		messageBox.MessageBox (desc, positiveButton, negativeButton, eventHandle);
	}

	void OnPlusGoldButton()
	{
		ReqSkillUp(SKILL_ID.GOLD_BONUS);
	}

	void OnPlusExpButton()
	{
		ReqSkillUp(SKILL_ID.EXP_BONUS);
	}
	
	void OnPlusDecideButton()
	{
		ReqSkillUp (SKILL_ID.LINE_BONUS);
	}
	
	void OnPlusLifeButton()
	{
		ReqSkillUp (SKILL_ID.LIFE_BONUS);
	}

	void OnPlusStumTimeButton()
	{
		ReqSkillUp(SKILL_ID.STIME_BONUS);
	}

	void OnPlusStumChargeButton()
	{
		ReqSkillUp (SKILL_ID.CHARGE_BONUS);
	}

	void OnSkillResetButton()
	{
		int cost = ZGameApp.Player.GetSkillResetCost();
		// A cost of 0 is treated as no skill points spent, so only a warning is shown and no
		// request is made.
		if (cost == 0) {
			NGUITools.PlaySound(warningSound);
			MessageBox("[FF6600]사용한 스킬포인트가 없습니다.", "확인", null, null);
		} else {
			// The gold check happens locally; the reset is sent only when the dialog is confirmed,
			// through OnSkillResetMsgResult.
			if (ZGameApp.Player.gold >= cost) {
				string desc = string.Format ("스킬을 초기화하시겠습니까?\n\n보유골드 : {0}\n필요골드 : {1}", ZGameApp.Player.gold, cost);
				MessageBox( desc, "확인", "취소", OnSkillResetMsgResult);
			} else {
				string desc = string.Format ("[FF6600]골드가 모자랍니다.\n\n[FFFFFF]보유골드 : {0}\n필요골드 : {1}", ZGameApp.Player.gold, cost);
				NGUITools.PlaySound(warningSound);
				MessageBox( desc, "확인", null, null);
			}
		}
	}

	private void OnSkillResetMsgResult(bool bOK)
	{
		if (bOK) {
			// This key must match the one popped in OnNetSkillReset.
			inputWait.PushWait (gameObject, "SkillInitURL");
			Dictionary<string, string> dic = new Dictionary<string, string>(){
				{ "useruid", ZGameApp.Player.uid.ToString() },
			};
		
			StartCoroutine( ZGameNet.ReqServer( ZGameURL.SkillInitURL, dic, OnNetSkillReset ));
		}
	}

	// check if you can skillup
	private bool CanSkillUp(SKILL_ID skill_id)
	{
		int level = ZGameApp.Player.GetSkillLevel( skill_id );
		// Level 5 is the cap. Below it, the next level's cost from ZSkill decides, and a missing
		// table entry counts as not allowed.
		if (level < 5) {
			ZSkill skill = ZSkill.Find( skill_id, level + 1);
			if (skill != null) {
				return ZGameApp.Player.skillpoint >= skill.needPoint;
			}
		}
		return false;
	}

	// skillup request
	private void ReqSkillUp( SKILL_ID skill_id )
	{
		int level = ZGameApp.Player.GetSkillLevel( skill_id );
		// At the cap a separate notice is shown. Other refusals fall to the point-shortage message
		// below, which is skipped when ZSkill has no entry for the next level.
		if (level == 5) {
			MessageBox("더이상 올릴 수 없습니다.", "확인", null, null);
			return;
		}

		if (CanSkillUp (skill_id)) {
			inputWait.PushWait (gameObject, "SkillUpURL");
			// Sends the target level, one above the current one, rather than an increment.
			Dictionary<string, string> dic = new Dictionary<string, string>(){
				{ "skillid", ((int)skill_id).ToString() },
				{ "skilllevel", (level+1).ToString() },
			};
			
			StartCoroutine( ZGameNet.ReqServer( ZGameURL.SkillUpURL, dic, OnNetSkillUp ));
		} else {
			ZSkill skill = ZSkill.Find( skill_id, level + 1);
			if (skill != null) {
				string desc = string.Format ("스킬포인트가 모자랍니다.\n필요포인트 : {0}", skill.needPoint);
				MessageBox( desc, "확인", null, null);
			}
		}
	}

	private void UpdateSkillStatus()
	{
		textStumPoint.text = string.Format("{0} 포인트", ZGameApp.Player.skillpoint);

		textGoldBonus.text = string.Format("[B9FE00]{0} [FFFFFF]%  ([B9FE00]{1}[FFFFFF]/5)", 
		                                   ZGameApp.Player.goldBonus, ZGameApp.Player.GetSkillLevel(SKILL_ID.GOLD_BONUS));

		textExpBonus.text = string.Format("[B9FE00]{0} [FFFFFF]%  ([B9FE00]{1}[FFFFFF]/5)", 
		                                  ZGameApp.Player.expBonus, ZGameApp.Player.GetSkillLevel(SKILL_ID.EXP_BONUS));

		// lifeBonus is shown times 10 and stumtimeBonus times 20, while the other bonuses are
		// shown as stored; a lifeBonus of 3 reads as 30 %.
		textHPBonus.text = string.Format("[B9FE00]{0} [FFFFFF]%  ([B9FE00]{1}[FFFFFF]/5)", 
		                                 (ZGameApp.Player.lifeBonus * 10), ZGameApp.Player.GetSkillLevel(SKILL_ID.LIFE_BONUS));

		textDecideBonus.text = string.Format("[B9FE00]{0} [FFFFFF]%  ([B9FE00]{1}[FFFFFF]/5)", 
		                                     ZGameApp.Player.lineBonus, ZGameApp.Player.GetSkillLevel(SKILL_ID.LINE_BONUS));

		textStumTimeBonus.text = string.Format("[B9FE00]{0} [FFFFFF]%  ([B9FE00]{1}[FFFFFF]/5)", 
		                                       (ZGameApp.Player.stumtimeBonus * 20), ZGameApp.Player.GetSkillLevel(SKILL_ID.STIME_BONUS));

		textStumChargeBonus.text = string.Format("[B9FE00]{0} [FFFFFF]%  ([B9FE00]{1}[FFFFFF]/5)", 
		                                         ZGameApp.Player.chargeBonus, ZGameApp.Player.GetSkillLevel(SKILL_ID.CHARGE_BONUS));

		// Each plus button gets the first sprite when CanSkillUp allows a level-up and the second
		// sprite otherwise.
		imgPlusGoldButton.spriteName = CanSkillUp (SKILL_ID.GOLD_BONUS) ? "main_top_PlusButton" : "main_top_PlusButton2";
		imgPlusExpButton.spriteName = CanSkillUp (SKILL_ID.EXP_BONUS) ? "main_top_PlusButton" : "main_top_PlusButton2";
		imgPlusDecideButton.spriteName = CanSkillUp (SKILL_ID.LINE_BONUS) ? "main_top_PlusButton" : "main_top_PlusButton2";
		imgPlusLifeButton.spriteName = CanSkillUp (SKILL_ID.LIFE_BONUS) ? "main_top_PlusButton" : "main_top_PlusButton2";
		imgPlusStumTimeButton.spriteName = CanSkillUp (SKILL_ID.STIME_BONUS) ? "main_top_PlusButton" : "main_top_PlusButton2";
		imgPlusStumChargeButton.spriteName = CanSkillUp (SKILL_ID.CHARGE_BONUS) ? "main_top_PlusButton" : "main_top_PlusButton2";
	}

	//
	// Network Process
	//
	
	private void OnNetSkillUp(int result, JsonData jsonData)
	{
		// Popped before the result check, so the wait also ends on failed requests.
		inputWait.PopWait (gameObject, "SkillUpURL");

		switch (result) {
		case ZGameNet.ZERROR_NONE:
			// The user array is read by position: 0 points, then gold, exp, life, line, stum time
			// and charge bonus in 1 to 6; the reset reply uses the same order.
			try {
				// update status
				ZGameApp.Player.skillpoint = int.Parse(jsonData ["user"] [0].ToString ());
				ZGameApp.Player.goldBonus = int.Parse(jsonData ["user"] [1].ToString ());
				ZGameApp.Player.expBonus = int.Parse(jsonData ["user"] [2].ToString ());
				ZGameApp.Player.lifeBonus = int.Parse(jsonData ["user"] [3].ToString ());
				ZGameApp.Player.lineBonus = int.Parse(jsonData ["user"] [4].ToString ());
				ZGameApp.Player.stumtimeBonus = int.Parse(jsonData ["user"] [5].ToString ());
				ZGameApp.Player.chargeBonus = int.Parse(jsonData ["user"] [6].ToString ());

				// update skills
				for (int i=0; i<jsonData["skills"].Count; i++) {
					SKILL_ID id = SKILL_ID.NONE;
					// Each skills entry holds an id and a level; the id text is parsed as a
					// SKILL_ID name or number, and NONE is skipped with a warning.
					id = (SKILL_ID)Enum.Parse(typeof(SKILL_ID), jsonData["skills"][i][0].ToString());
					if (id != SKILL_ID.NONE) {
						ZGameApp.Player.AddSkill( id, int.Parse(jsonData["skills"][i][1].ToString()) );
					} else {
						Debug.LogWarning("Invalid skill id");
					}
				}
				UpdateSkillStatus();
			} catch (KeyNotFoundException ex) {
				Debug.LogException( ex );
				ZNativeSDK.ShowAlert("오류", ex.ToString(), "OK", string.Empty);
			}
			break;
		default:
			MessageBox("스킬업을 할 수 없습니다", "확인", null, null);
			break;
		}
	}

	private void OnNetSkillReset(int result, JsonData jsonData)
	{
		inputWait.PopWait (gameObject, "SkillInitURL");

		switch (result) {
		case ZGameNet.ZERROR_NONE:
			try {
				// update status
				ZGameApp.Player.skillpoint = int.Parse(jsonData ["user"] [0].ToString ());
				ZGameApp.Player.goldBonus = int.Parse(jsonData ["user"] [1].ToString ());
				ZGameApp.Player.expBonus = int.Parse(jsonData ["user"] [2].ToString ());
				ZGameApp.Player.lifeBonus = int.Parse(jsonData ["user"] [3].ToString ());
				ZGameApp.Player.lineBonus = int.Parse(jsonData ["user"] [4].ToString ());
				ZGameApp.Player.stumtimeBonus = int.Parse(jsonData ["user"] [5].ToString ());
				ZGameApp.Player.chargeBonus = int.Parse(jsonData ["user"] [6].ToString ());
				
				// update items
				ZGameApp.Player.ItemReset();
				// Items are cleared and rebuilt from the two-number entries of the items array,
				// and skills are then cleared on the client rather than read from the reply.
				for (int i=0; i<jsonData["items"].Count; i++) {
					ZGameApp.Player.AddItem( int.Parse(jsonData["items"][i][0].ToString()), 
					                        int.Parse(jsonData["items"][i][1].ToString()));
				}

				// update skills
				ZGameApp.Player.SkillReset();
				UpdateSkillStatus();
			} catch (KeyNotFoundException ex) {
				Debug.LogException( ex );
				ZNativeSDK.ShowAlert("오류", ex.ToString(), "OK", string.Empty);
			}
			break;
		default:
			MessageBox("스킬 초기화를 할 수 없습니다.", "확인", null, null);
			break;
		}
	}
}
