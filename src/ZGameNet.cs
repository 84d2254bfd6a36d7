/*
 * Sends encrypted requests to the game server from Unity coroutines. Each request JSON-encodes its
 * parameters, AES-encrypts them with the shared aesEncoder and posts them with the current
 * netSequence. Each reply is decrypted and parsed with LitJson, and its seq value replaces
 * netSequence for the next call. ReqLogin stores the PHP session cookie that later ReqServer calls
 * send, then starts the requests queued in ZReconnect. ReqServer runs one request at a time
 * through the bRequest flag and hands the others to ZReconnect; on serious errors it shows an
 * alert, and dismissing that alert resets bRequest and calls ZGameApp.ReconnectGame.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using LitJson;
using Prime31;

public static class ZGameNet
{
	/// <summary>
	/// Result code the server returns for success.
	/// </summary>
	public const int ZERROR_NONE = 0;

	public static AESEncoder aesEncoder = new AESEncoder("YOUR_AES_KEY_16B", "YOUR_AES_KEY_16B");
    /// <summary>
    /// Sent as the seq field of every request and replaced by the seq value of each parsed reply,
    /// so it always holds the value from the last reply.
    /// </summary>
    public static string netSequence = string.Empty;
    public static string netPlayKey = string.Empty;

    /// <summary>
    /// The ZReconnect event whose request is running; ReqServer marks it complete after an
    /// error-free call and then fetches the next one.
    /// </summary>
    public static ZReqEvent reqEvent = null;

    /// <summary>
    /// True while a ReqServer call is between sending and finishing; cleared at its end and by the
    /// alert handlers.
    /// </summary>
    public static bool bRequest = false;

    /// <summary>
    /// Reports through onComplete: null means success, and any other value is the message to show
    /// the user.
    /// </summary>
    public static IEnumerator ReqLogin(string userID, string userPW, Action<string> onComplete)
    {
		// Clearing first means a failed login leaves no earlier session cookie in place.
		ZGameApp.ClearSessionCookie();
		
        var param = new Dictionary<string, string>
        {
            { "username", userID },
            { "passwd", userPW },
            { "gameid", ZGameApp.GameID },
            { "version", ZGameApp.VersionCode.ToString() },
            { "deviceuid", ZGameApp.DeviceUID }
        };

        string jsonText = Json.jsonEncode(param);
        string cipherText = aesEncoder.Encrypt(jsonText);

        if (cipherText == null)
        {
            Debug.LogError("AESEncoder.Encrypt()");
            onComplete("AES encrypt errorer.");
            yield break;
        }

        var form = new WWWForm();

        form.AddField("seq", netSequence);
        form.AddField("encrypt", cipherText);

        // Login posts without the session cookie header, unlike ReqServer.
        WWW www = new WWW(ZGameURL.LoginURL, form);
		
        yield return www;

		if (string.IsNullOrEmpty(www.error))
        {
            try
            {
                // A null decrypt result is only logged and parsing continues; any exception of the
                // types in the catch filter below ends in the generic error message.
                string jsonStr = aesEncoder.Decrypt(www.text);
                if (jsonStr == null)
                {
                    Debug.LogError("can't aesEncoder.Decrypt");
                }
                JsonData data = JsonMapper.ToObject(jsonStr);

                if (data["seq"] != null)
                {
                    netSequence = data["seq"].ToString();
                }
                else
                {
                    Debug.LogError("can't found sequence");
                }


                int result = int.Parse(data["result"].ToString());
				
                switch (result)
                {
                    case ZERROR_NONE:
						// Success still needs a PHPSESSID entry in the Set-Cookie header. The
						// header is split on ';' and the first piece that contains that name is
						// stored as the session cookie.
						bool bFindCookie = false;
						
                        if (www.responseHeaders.ContainsKey("SET-COOKIE"))
						{
                            char[] splitter = {';'};
                            string[] splitArr = www.responseHeaders["SET-COOKIE"].Split(splitter);
							
                            foreach (string str in splitArr)
                            {
                                if (string.IsNullOrEmpty(str)) continue;
								
                                if (str.Contains("PHPSESSID"))
                                {
                                    bFindCookie = true;
                                    ZGameApp.SetSessionCookie(str);
                                    break;
                                }
                            }
                        }
						
                        if (bFindCookie)
                        {
                            if (ZGameApp.Player.SetPlayerInfo(data))
                            {
                                ZGameApp.UserID = userID;
                                ZGameApp.UserPW = userPW;
                                // The caller learns of success before ZReconnect's pending
                                // requests are started.
                                onComplete(null);
								
                                reqEvent = ZReconnect.Instance.ProcessRequest();
                            }
                            else
                            {
                                onComplete("플레이어 정보가 잘못되었습니다.");
                            }
                        }
                        else
                        {
                            onComplete("쿠키정보를 찾을 수 없습니다.");
                        }
						
						break;
						
                    // Code 4 is the wrong-credentials reply; every other non-zero code gets the
                    // generic message.
                    case 4:
                        Debug.Log("login error : " + result);
                        onComplete("아이디와 암호가 올바르지 않습니다.\n다시한번 확인해 주세요.");
                        break;
                    default:
                        Debug.Log("login error : " + result);
                        onComplete("죄송합니다.알 수 없는 오류가 발생했습니다.\n같은 문제가 계속 발생한다면 어플리케이션을 재설치해 주세요.");
                        break;
                }
            }
            catch (Exception json) when (json is JsonException || json is KeyNotFoundException || json is FormatException || json is ArgumentNullException)
            {
                Debug.LogException(json);

                onComplete("죄송합니다.알 수 없는 오류가 발생했습니다.\n같은 문제가 계속 발생한다면 어플리케이션을 재설치해 주세요.");
            }
        }
        else
        {
            Debug.Log(www.error);
            onComplete("죄송합니다.알 수 없는 오류가 발생했습니다.\n같은 문제가 계속 발생한다면 어플리케이션을 재설치해 주세요.");

        }
    }

    /// <summary>
    /// Performs one server call and reports (result, data) to onComplete, with -1 and null for
    /// local or transport failures. While another call is running or ZReconnect is logging in, the
    /// request goes into ZReconnect's queue instead of being sent.
    /// </summary>
    public static IEnumerator ReqServer(string url, Dictionary<string, string> parameters, Action<int, JsonData> onComplete)
    {
        if (bRequest || ZReconnect.Instance.isLogging)
		{
			ZReconnect.Instance.AddRequest(url, parameters, onComplete);
		}
		else
		{
			bRequest = true;
			bool bError = false;

			string jsonText = Json.jsonEncode(parameters);
			string cipherText = aesEncoder.Encrypt(jsonText);

			// An encryption failure reports -1 but leaves bError false, so the queue still
			// advances below.
			if (cipherText == null)
			{
				Debug.LogError("AESEncoder.Encrypt()");

				if (onComplete != null) onComplete(-1, null);
			}
			else
			{
				WWWForm form = new WWWForm();

				form.AddField("seq", netSequence);
				form.AddField("encrypt", cipherText);

				WWW www = null;
				// With a session cookie, the raw form bytes are sent with ZGameApp.SessionCookie
				// as the request headers.
				if(ZGameApp.IsSessionCookieSet) {
					www = new WWW(url, form.data, ZGameApp.SessionCookie);
				}else {
					www = new WWW(url, form);
				}

				yield return www;

				if (www.error == null)
				{
					try
					{
						string jsonStr = aesEncoder.Decrypt(www.text);
						
						if (jsonStr == null)
						{
							Debug.LogError("can't aesEncoder.Decrypt");
						}			
		                JsonData data = JsonMapper.ToObject(jsonStr);

						
						if (data["seq"] != null)
						{
							netSequence = data["seq"].ToString();
						}
						else
						{
							Debug.LogError("can't found sequence");
						}

						int result = int.Parse(data["result"].ToString());

						switch (result)
						{
							case ZERROR_NONE:
								break;

							// Not logged in: the request and onComplete go to
							// ZReconnect.ServerReconnect, and this call does not invoke onComplete
							// itself.
							case 1:
								Debug.Log(url);
								Debug.Log("ERR_NOT_LOGIN");

								// Removes any seq entry from the caller's parameters before they
								// are handed over for the retry.
								parameters.Remove("seq");
								ZReconnect.Instance.ServerReconnect(url, parameters, onComplete);
								break;

							// Codes 2 to 6 are shown or logged but are still reported to
							// onComplete and let the queue advance. Codes 7, 8 and unknown codes
							// also set bError and raise the disconnect alert.
							case 2:
								Debug.LogError(url);
								// Codes other than 0 and 1 read data["msg"]; a
								// KeyNotFoundException from a missing key is caught below and
								// reported as -1.
								ZNativeSDK.ShowToast("ERR_NOT_FILLED : " + data["msg"].ToString(), true);
								break;

							case 3:
								Debug.LogError(url);
								ZNativeSDK.ShowToast("ERR_INVALID_DATA : " + data["msg"].ToString(), true);
								break;

							case 4:
								Debug.Log(url);
								Debug.Log("ERR_EXCEPTION : " + data["msg"].ToString());
								break;

							case 5:
								Debug.LogError(url);
								Debug.Log("ERR_VIOLATION : " + data["msg"].ToString());
								break;

							case 6:
								Debug.LogError(url);
								ZNativeSDK.ShowToast("ERR_PHARSING : " + data["msg"].ToString(), true);
								break;

							case 7:
								Debug.LogError(url);
								ZNativeSDK.ShowToast("result(" + result + ") : " + data["msg"].ToString(), true);
								bError = true;
								
								NetDisconnect();
								break; 

							case 8:
								Debug.LogError(url);
								ZNativeSDK.ShowToast("result(" + result + ") : " + data["msg"].ToString(), true);
								bError = true;

								NetDisconnect();
								break;
							default:
								Debug.LogError(url);
								ZNativeSDK.ShowToast("result(" + result + ") : " + data["msg"].ToString(), true);
								bError = true;

								NetDisconnect();
								break;
						}

						if (result != 1)
						{
							if (onComplete != null)
							{
								onComplete(result, data);
							}
						}
					}
					catch (Exception json) when (json is JsonException || json is FormatException || json is ArgumentNullException)
					{
						Debug.LogError(url);
						Debug.LogError(www.text);
						if (onComplete != null)
	                    {
	                        onComplete(-1, null);
	                    }
						
	                    ZNativeSDK.ShowAlert("오류", json.ToString(), "OK", string.Empty);
					}
					catch (KeyNotFoundException key)
					{
						Debug.LogError(url);
						Debug.LogError(www.text);
						if (onComplete != null)
	                    {
	                        onComplete(-1, null);
	                    }
						
	                    ZNativeSDK.ShowAlert("오류", key.ToString(), "OK", string.Empty);
					}
				}
				else
				{
					// Transport error: reports -1, sets bError and raises the disconnect alert, so
					// reqEvent is not completed here.
					Debug.LogError(url);
					Debug.LogError(www.text);
					if (onComplete != null)
						onComplete(-1, null);
					
					Debug.LogError(www.error);
					bError = true;

					NetDisconnect();
				}
			}

			// bRequest is cleared in every case. Only an error-free call completes the current
			// ZReconnect event and, unless a login is in progress, takes the next one.
			bRequest = false;
			if (!bError)
			{
				if (reqEvent != null)
				{
					ZReconnect.Instance.CompleteRequest(reqEvent);
				}

				if (!ZReconnect.Instance.isLogging)
				{
					reqEvent = ZReconnect.Instance.ProcessRequest();
				}
			}
			else
			{
                Debug.Log("ReqServer bError");
				
			}
		}
    }

    public static void ReqUserPhoto(string url, Action<int, Texture> onComplete)
    {
        ZReconnect.Instance.ReqUserPhoto(url, onComplete);
    }

    /// <summary>
    /// Subscribes both alert handlers before showing the alert, so either confirming or cancelling
    /// it leads to a reconnect. Without a message, a fixed text about the network connection is
    /// shown.
    /// </summary>
    public static void NetDisconnect(string message = null)
	{
		EtceteraAndroidManager.alertButtonClickedEvent += OnAlertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent += OnAlertCancelledEvent;
		
		
		if (!string.IsNullOrEmpty(message))
		{
			ZNativeSDK.ShowAlert("STUM", message, "확인", string.Empty);
		}
		else
		{
			ZNativeSDK.ShowAlert("STUM", "네트워크 연결이 원활하지 않습니다.\n잠시후 다시 접속해주세요.", "확인", string.Empty);
		}
	}

	/// <summary>
	/// Same flow as NetDisconnect, differing only in the default text, which asks the user to log
	/// in again.
	/// </summary>
	public static void LoginDisconnect(string message = null)
	{
		EtceteraAndroidManager.alertButtonClickedEvent += OnAlertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent += OnAlertCancelledEvent;
		
		
		if (!string.IsNullOrEmpty(message))
		{
			ZNativeSDK.ShowAlert("STUM", message, "확인", string.Empty);
		}
		else
		{
			ZNativeSDK.ShowAlert("STUM", "서버와의 연결이 종료되었습니다.\n다시 로그인 해주세요.", "확인", string.Empty);
		}
	}
	
	
	/// <summary>
	/// Each handler unsubscribes from both events, so one alert produces one reconnect. bRequest is
	/// cleared so that the next ReqServer call is sent rather than queued.
	/// </summary>
	public static void OnAlertButtonClickedEvent(string positiveButton)
    {
		EtceteraAndroidManager.alertButtonClickedEvent -= OnAlertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent -= OnAlertCancelledEvent;


        bRequest = false;
        ZGameApp.ReconnectGame();
    }
    public static void OnAlertCancelledEvent()
    {
		EtceteraAndroidManager.alertButtonClickedEvent -= OnAlertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent -= OnAlertCancelledEvent;


        bRequest = false;
        ZGameApp.ReconnectGame();
    }
}
