// Stand-in for the Unity engine (UnityEngine.dll): WWW and WWWForm over real HTTP (HttpClient) and
// file reads. The setting WWW_HOSTS (host=http://127.0.0.1:39520,host2=...) sends a request for a
// listed host to that base instead, path and query kept.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		internal static int s_InFlight, s_Started;
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseCookies = false }) { Timeout = TimeSpan.FromSeconds(30) };
		static string s_HostsSetting;
		static Dictionary<string, string> s_Hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		readonly string m_Url;
		volatile bool m_Done;
		byte[] m_Bytes = new byte[0];
		string m_Error;
		readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, WWWForm form) : this(url, form.data, null) { }

		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			m_Url = url;
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				string path = url.Substring(7).Replace('\\', '/');
				if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
				else m_Error = "Couldn't open file " + path;
				m_Done = true;
				return;
			}
			HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Rewrite(url));
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
			}
			if (headers != null)
				foreach (DictionaryEntry h in headers)
				{
					if (h.Value == null) continue;
					string name = h.Key.ToString();
					if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null)
					{
						request.Content.Headers.Remove(name);
						request.Content.Headers.TryAddWithoutValidation(name, h.Value.ToString());
					}
					else request.Headers.TryAddWithoutValidation(name, h.Value.ToString());
				}
			Interlocked.Increment(ref s_InFlight);
			s_Started++;
			Task.Run(() => Send(request));
		}

		internal static void WaitAll()
		{
			SpinWait.SpinUntil(() => Volatile.Read(ref s_InFlight) == 0, TimeSpan.FromSeconds(60));
		}

		async Task Send(HttpRequestMessage request)
		{
			try
			{
				using (HttpResponseMessage response = await s_Client.SendAsync(request))
				{
					m_Bytes = await response.Content.ReadAsByteArrayAsync();
					m_Headers["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach (var h in response.Headers) m_Headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (var h in response.Content.Headers) m_Headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					if (!response.IsSuccessStatusCode) m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_Error = e.Message;
			}
			finally
			{
				m_Done = true;
				Interlocked.Decrement(ref s_InFlight);
			}
		}

		static string Rewrite(string url)
		{
			string setting = Environment.GetEnvironmentVariable("WWW_HOSTS") ?? string.Empty;
			if (setting != s_HostsSetting)
			{
				Dictionary<string, string> hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				foreach (string pair in setting.Split(',', StringSplitOptions.RemoveEmptyEntries))
				{
					int eq = pair.IndexOf('=');
					if (eq > 0) hosts[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim().TrimEnd('/');
				}
				s_Hosts = hosts;
				s_HostsSetting = setting;
			}
			Uri uri = new Uri(url);
			return s_Hosts.TryGetValue(uri.Host, out string target) ? target + uri.PathAndQuery : url;
		}

		/// <summary>
		/// The version is ignored and nothing is cached. Unity stores the download and serves it
		/// from the cache later; Caching below matches this stub by never reporting a cached
		/// version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

		public string url { get { return m_Url; } }

		public bool isDone { get { return m_Done; } }

		/// <summary>
		/// Only 0 or 1 here, unlike Unity, which reports the fraction downloaded so far.
		/// </summary>
		public float progress { get { return m_Done ? 1f : 0f; } }

		public string error { get { return m_Done ? m_Error : null; } }

		public byte[] bytes { get { return m_Bytes; } }

		public string text
		{
			get
			{
				string s = Encoding.UTF8.GetString(m_Bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}

		public Dictionary<string, string> responseHeaders { get { return m_Headers; } }

		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(m_Bytes);
				return tex;
			}
		}

		AssetBundle m_Bundle;

		public AssetBundle assetBundle
		{
			get
			{
				if (m_Bundle == null && m_Error == null) m_Bundle = AssetBundle.FromZip(m_Bytes);
				return m_Bundle;
			}
		}

		public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false); }

		/// <summary>
		/// threeD and stream are ignored here, unlike Unity, where they choose a 3D clip and
		/// streamed playback.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD, bool stream)
		{
			string path = m_Url.Replace('\\', '/');
			return AudioClip.FromFile(Path.GetFileNameWithoutExtension(path.Split('?')[0]), m_Bytes);
		}

		/// <summary>
		/// Does nothing here, unlike Unity's Dispose, which aborts a download in progress and frees
		/// its resources.
		/// </summary>
		public void Dispose() { }
	}

	public sealed class WWWForm
	{
		readonly StringBuilder m_Data = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (m_Data.Length > 0) m_Data.Append('&');
			m_Data.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
		}

		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }

		public byte[] data { get { return Encoding.UTF8.GetBytes(m_Data.ToString()); } }
	}

	public static class Caching
	{
		public static bool ready { get { return true; } }
		public static bool IsVersionCached(string url, int version) { return false; }
	}
}
