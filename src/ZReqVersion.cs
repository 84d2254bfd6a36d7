/*
 * A coroutine that fetches the version XML and decides whether the game may start. An unreachable
 * server or unreadable XML gives ERROR. CHECK set to 1 gives CHECK, and a VERSION_CODE above the
 * app's gives UPDATE. Otherwise the data bundle is loaded if not already held, and OK follows.
 * Missing or non-numeric tags make int.Parse throw, which ends the coroutine before onResult is
 * called.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;

// 버전 확인 (stum.xml) 과 게임 데이타 (DATA.unity3d) 다운로드
public class ZReqVersion
{
	public enum RESULT
	{
		OK,
		ERROR,
		UPDATE,
		CHECK,
	}

	public static IEnumerator ReqVersion(Action<RESULT, string> onResult, Action<WWW> onPatchDownload)
	{
		WWW www = new WWW(ZGameURL.VersionURL);
		yield return www;

		if (www.error != null)
		{
			onResult(RESULT.ERROR, "서버에 접속할 수 없습니다.\n" + www.error);
			yield break;
		}

		XmlDocument xmlDoc = new XmlDocument();
		// With no resolver, no external DTD or entity is fetched while loading.
		xmlDoc.XmlResolver = null;
		try
		{
			xmlDoc.Load(new MemoryStream(Encoding.UTF8.GetBytes(www.text)));
		}
		catch (XmlException e)
		{
			Debug.LogException(e);
			onResult(RESULT.ERROR, "버전 정보를 읽을 수 없습니다.");
			yield break;
		}

		XmlNode root = xmlDoc.SelectSingleNode("STUM");
		int version_code = int.Parse(root.SelectSingleNode("VERSION_CODE").InnerText);
		int check_server = int.Parse(root.SelectSingleNode("CHECK").InnerText);
		int asset_version = int.Parse(root.SelectSingleNode("ASSET_VERSION").InnerText);

		if (check_server == 1)
		{
			onResult(RESULT.CHECK, "서버 점검중입니다.\n잠시후 다시 접속해주세요.");
			yield break;
		}
		// An app version equal to or above the server's passes.
		if (ZGameApp.VersionCode < version_code)
		{
			onResult(RESULT.UPDATE, "새버전이 있습니다.\n앱스토어를 통해 업데이트가 필요합니다.");
			yield break;
		}

		// The bundle is fetched once per run. LoadFromCacheOrDownload needs Caching.ready and
		// reuses the cached copy when its version matches ASSET_VERSION. onPatchDownload gets the
		// WWW before the wait, so the caller can show progress.
		if (ZGameApp.dataAssetBundle == null)
		{
			while (!Caching.ready) yield return null;
			WWW patch = WWW.LoadFromCacheOrDownload(ZGameURL.GameDataAssetURL, asset_version);
			onPatchDownload(patch);
			yield return patch;

			if (patch.error != null || patch.assetBundle == null)
			{
				onResult(RESULT.ERROR, "게임 데이타를 받을 수 없습니다.\n" + patch.error);
				yield break;
			}
			ZGameApp.dataAssetBundle = patch.assetBundle;
		}
		onResult(RESULT.OK, null);
	}
}
