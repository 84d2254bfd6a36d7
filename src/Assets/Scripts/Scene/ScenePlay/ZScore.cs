using UnityEngine;

// 한 곡 플레이의 점수: XNoteManager 가 판정마다 Decide 를 부른다. 값은 모두 ZGameMusic.CurMusic 에서.
// - Windows: GREAT/COOL/GOOD are greatTime/coolTime/goodTime x (1 + decideBonusRatio x decideBonus,
//   + ItemDecideBonus with LUCKYLINE); BAD is badTime, not widened, since a note passes by at badTime.
// - Score: greatScore/coolScore/goodScore/badScore, nothing for MISS, times nStumTime while stum time runs.
//   A hold tick adds addNoteScore; the combo bonus is comboBonusScore x combo.
// - Combo: a hit (GREAT, COOL, GOOD, BAD) carries it on, MISS breaks it.
// - HP starts at maxLife + lifeBonus x 10 % of maxLife (as XStumPoint shows it). MISS takes 10, or one capsule
//   while any is left (LIFECAPSULE gives 10); BAD takes 2. HP stays at 0 or more.
// - Stum gauge, 0..stumChargeMax: a judgement adds stumChargeGreat..stumChargeMiss, a gain times
//   (1 + chargeBonus / 100, + itemStumChargeBonus with STUMCHARGE); it does not charge while stum time runs.
//   Each quarter steps nStumTime 1 -> 2 -> 4 -> 6 -> 8 (full). Stum time empties it, and ends at x1.
//   The stum starter fills it up to the x2 step.
// - HitRate = (GREAT x greatScore + COOL x coolScore + GOOD x goodScore + BAD x badScore) / (noteCount x greatScore).
//   Rank: F for an unfinished song, else P at 1, S from .95, A .9, B .8, C .7, D .6, F below.
// - missCount: the notes not hit, judged or not: noteCount - GREAT - COOL - GOOD - BAD.
public class ZScore
{
	static readonly int[] s_stumSteps = { 1, 2, 4, 6, 8 };
	static readonly float[] s_rankRates = { 1f, 0.95f, 0.9f, 0.8f, 0.7f, 0.6f };

	public int nScore;
	public int nCombo;
	public int nMaxCombo;
	public int nGreat;
	public int nCool;
	public int nGood;
	public int nBad;
	public int nMiss;
	public int noteCount;
	public int nCapsule;
	public int nMaxHP;
	public int nCurHP;
	public int nStumTime = 1;
	public bool bStumTime;
	public bool bSuccess;

	public float decideGreatTime;
	public float decideCoolTime;
	public float decideGoodTime;
	public float decideBadTime;

	ZGameMusic m_music;
	float m_fStumCharge;
	float m_fChargeRatio;

	public ZScore()
	{
		m_music = ZGameMusic.CurMusic;

		float widen = 1f + m_music.decideBonusRatio * m_music.decideBonus;
		if (m_music.HasItem(ITEM_ID.LUCKYLINE)) widen += m_music.ItemDecideBonus;
		decideGreatTime = m_music.greatTime * widen;
		decideCoolTime = m_music.coolTime * widen;
		decideGoodTime = m_music.goodTime * widen;
		decideBadTime = m_music.badTime;

		m_fChargeRatio = 1f + m_music.chargeBonus / 100f;
		if (m_music.HasItem(ITEM_ID.STUMCHARGE)) m_fChargeRatio += m_music.itemStumChargeBonus;

		noteCount = m_music.noteTrack.NoteCount;
		// Integer arithmetic, so the bonus is truncated: maxLife 100 and lifeBonus 3 give 100 + 30
		// = 130.
		nMaxHP = nCurHP = m_music.maxLife + m_music.maxLife * m_music.lifeBonus / 10;
		nCapsule = m_music.HasItem(ITEM_ID.LIFECAPSULE) ? 10 : 0;
	}

	public int nStumValue { get { return (int)m_fStumCharge; } }

	public int missCount { get { return noteCount - nGreat - nCool - nGood - nBad; } }

	public float HitRate
	{
		get
		{
			// With no notes the rate is 0, which also avoids a division by zero.
			if (noteCount == 0) return 0f;
			int points = nGreat * m_music.greatScore + nCool * m_music.coolScore + nGood * m_music.goodScore + nBad * m_music.badScore;
			return (float)points / (noteCount * m_music.greatScore);
		}
	}

	public StumRank Rank
	{
		get
		{
			float rate = HitRate;
			// When bSuccess is false the loop never runs, so an unfinished song is always RANK_F.
			for (int i = 0; bSuccess && i < s_rankRates.Length; i++)
			{
				if (rate >= s_rankRates[i]) return (StumRank)i;
			}
			return StumRank.RANK_F;
		}
	}

	public void Decide(NoteDecide decide)
	{
		int score = 0;
		int charge = 0;
		switch (decide)
		{
			case NoteDecide.GREAT: nGreat++; score = m_music.greatScore; charge = m_music.stumChargeGreat; break;
			case NoteDecide.COOL: nCool++; score = m_music.coolScore; charge = m_music.stumChargeCool; break;
			case NoteDecide.GOOD: nGood++; score = m_music.goodScore; charge = m_music.stumChargeGood; break;
			case NoteDecide.BAD: nBad++; score = m_music.badScore; charge = m_music.stumChargeBad; TakeLife(2); break;
			case NoteDecide.MISS:
				nMiss++;
				charge = m_music.stumChargeMiss;
				if (nCapsule > 0) nCapsule--;
				else TakeLife(10);
				break;
		}

		if (decide == NoteDecide.MISS) nCombo = 0;
		else if (++nCombo > nMaxCombo) nMaxCombo = nCombo;

		// The multiplier applies only while stum time runs; otherwise the plain score is added.
		nScore += bStumTime ? score * nStumTime : score;
		// Only positive gains are scaled. A MISS's negative charge drains at face value, so with a
		// ratio of 1.1 a GREAT adds 4.4 but a MISS still takes 5.
		if (!bStumTime) Charge(charge > 0 ? charge * m_fChargeRatio : charge);
	}

	public void AddNoteScore()
	{
		nScore += m_music.addNoteScore;
	}

	public int AddComboScore()
	{
		int bonus = m_music.comboBonusScore * nCombo;
		nScore += bonus;
		return bonus;
	}

	public bool EnableStumTime()
	{
		// Stum time starts only from the x2 step or higher, and it cannot start again while it
		// runs.
		if (bStumTime || nStumTime == 1) return false;
		bStumTime = true;
		m_fStumCharge = 0f;
		return true;
	}

	public void DisableStumTime()
	{
		bStumTime = false;
		nStumTime = 1;
	}

	public void EnableStumStarter()
	{
		// Max(0, …) keeps the starter from lowering a gauge that is already past a quarter.
		if (!bStumTime) Charge(Mathf.Max(0f, m_music.stumChargeMax / 4f - m_fStumCharge));
	}

	void TakeLife(int life)
	{
		nCurHP = Mathf.Max(nCurHP - life, 0);
	}

	void Charge(float gain)
	{
		m_fStumCharge = Mathf.Clamp(m_fStumCharge + gain, 0f, m_music.stumChargeMax);
		// The clamp keeps the index within 0..4, and a full gauge gives 4, which is x8. With a max
		// of 100, a charge of 60 gives 2.4, so index 2 and x4.
		nStumTime = s_stumSteps[(int)(m_fStumCharge * 4f / m_music.stumChargeMax)];
	}
}
