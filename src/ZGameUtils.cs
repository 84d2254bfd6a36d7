/*
 * Static helpers for rank letters, input checks, texture resizing and UI scaling against a 1280 by
 * 720 design size.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public static class ZGameUtils
{
	const float DesignWidth = 1280f;
	const float DesignHeight = 720f;

	public static StumRank StringToRank(string rank)
	{
		switch (rank)
		{
			case "P": return StumRank.RANK_P;
			case "S": return StumRank.RANK_S;
			case "A": return StumRank.RANK_A;
			case "B": return StumRank.RANK_B;
			case "C": return StumRank.RANK_C;
			case "D": return StumRank.RANK_D;
			case "F": return StumRank.RANK_F;
		}
		return StumRank.NONE;
	}

	public static string RankToString(StumRank rank)
	{
		if (rank == StumRank.NONE)
			return "-";
		// Drops the first five characters of the enum name, so RANK_S gives "S".
		return rank.ToString().Substring(5);
	}

	// 등급별 플레이 횟수의 평균 등급
	public static StumRank RankAvg(int P, int S, int A, int B, int C, int D, int F)
	{
		int total = P + S + A + B + C + D + F;
		if (total == 0)
			return StumRank.NONE;
		// P weighs 0 and F weighs 6. The rounded mean weight is cast straight to StumRank. For
		// example, one A and one B give 5 / 2 = 2.5, which RoundToInt rounds to the even value 2.
		int sum = S * 1 + A * 2 + B * 3 + C * 4 + D * 5 + F * 6;
		return (StumRank)Mathf.RoundToInt((float)sum / total);
	}

	// 난이도를 음악 레벨 (1~5) 로
	public static int DifficultToMusicLevel(int level)
	{
		// Out-of-range levels are pinned: 0 gives 1 and 9 gives 5.
		return Mathf.Clamp(level, 1, 5);
	}

	public static bool CheckEmail(string email)
	{
		return Regex.IsMatch(email, @"^[A-Za-z0-9._%+-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,}$");
	}

	// 한글, 영문, 숫자만 허용
	public static bool IsAllowedNickname(string nickname)
	{
		// The star lets an empty nickname pass. The Hangul range covers complete syllables only,
		// so lone jamo are rejected.
		return Regex.IsMatch(nickname, @"^[0-9A-Za-z\uAC00-\uD7A3]*$");
	}

	public static bool IsAllowedUserStatus(string status)
	{
		// Rejects any status that contains <, >, a double or single quote, or a backslash. An
		// empty status passes.
		return !Regex.IsMatch(status, @"[<>""'\\]");
	}

	public static Texture2D ResizeTexture(Texture2D source, int width, int height)
	{
		Texture2D result = new Texture2D(width, height);
		Color[] pixels = new Color[width * height];
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				// Nearest-neighbour sampling by integer division. Shrinking a 100-pixel-wide
				// source to 50 reads source column 98 for x = 49.
				pixels[y * width + x] = source.GetPixel(x * source.width / width, y * source.height / height);
			}
		}
		result.SetPixels(pixels);
		result.Apply();
		return result;
	}

	// 가로 해상도에 맞춰 UI 크기 조정
	public static void ScreenWidthAdjustment(GameObject go)
	{
		// Scale is the screen aspect over 16:9, capped at 1. A 1280 by 800 screen gives 1.6 /
		// 1.78, about 0.9, while wider screens stay at 1.
		float scale = Mathf.Min(1f, (float)Screen.width / Screen.height / (DesignWidth / DesignHeight));
		go.transform.localScale = new Vector3(scale, scale, scale);
	}

	// 세로 화면 (Dots) 에서 세로 해상도에 맞춰 조정
	public static void ScreenHeightAdjustment(GameObject go)
	{
		// The same ratio for a portrait screen. 720 by 1280 gives exactly 1, and a squarer screen
		// shrinks the UI.
		float scale = Mathf.Min(1f, (float)Screen.height / Screen.width / (DesignWidth / DesignHeight));
		go.transform.localScale = new Vector3(scale, scale, scale);
	}
}
