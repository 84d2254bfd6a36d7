// Stand-in for the STUM game server: the PHP paths. A request posts `seq` and `encrypt` (the JSON of the
// parameters, AES-128-CBC with the client's key, Base64); the answer is the AES-encrypted JSON with
// `seq`, `result` and the fields the client reads. A session is the PHPSESSID cookie that login sets;
// a path that needs one answers result 1 without it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace GameServer
{
	[AttributeUsage(AttributeTargets.Method)]
	sealed class PathAttribute : Attribute
	{
		public readonly string Path;
		public bool Session = true;
		public PathAttribute(string path) { Path = path; }
	}

	/// <summary>One request: its parameters, the session's user and the HTTP exchange.</summary>
	public sealed class Call
	{
		public Dictionary<string, string> Args;
		public User User;
		internal HttpListenerContext Context;

		public string Get(string key)
		{
			if (!Args.TryGetValue(key, out string v)) throw new KeyNotFoundException(key + " is missing");
			return v;
		}

		public string Get(string key, string missing) { return Args.TryGetValue(key, out string v) ? v : missing; }

		public int Int(string key) { return int.Parse(Get(key)); }
	}

	public sealed partial class StumServer
	{
		// the client's key and IV (ZGameNet.aesEncoder)
		static readonly byte[] Key = Encoding.UTF8.GetBytes("YOUR_AES_KEY_16B");

		public readonly State State;

		static readonly Dictionary<string, (MethodInfo method, bool session)> s_Paths = FindPaths();

		static Dictionary<string, (MethodInfo, bool)> FindPaths()
		{
			Dictionary<string, (MethodInfo, bool)> paths = new Dictionary<string, (MethodInfo, bool)>();
			foreach (MethodInfo m in typeof(StumServer).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
				foreach (PathAttribute p in m.GetCustomAttributes<PathAttribute>())
					paths[p.Path] = (m, p.Session);
			return paths;
		}

		/// <summary>An answer: the result and the fields, given as name, value pairs.</summary>
		public static Dictionary<string, object> Answer(int result, params object[] fields)
		{
			Dictionary<string, object> answer = new Dictionary<string, object> { { "result", result } };
			for (int i = 0; i + 1 < fields.Length; i += 2) answer[(string)fields[i]] = fields[i + 1];
			return answer;
		}

		public static Dictionary<string, object> Ok(params object[] fields) { return Answer(0, fields); }

		byte[] HandlePhp(HttpListenerContext ctx)
		{
			if (!s_Paths.TryGetValue(ctx.Request.Url.AbsolutePath, out var path)) return null;
			Dictionary<string, string> form = ParseForm(new StreamReader(ctx.Request.InputStream).ReadToEnd());
			int.TryParse(form.GetValueOrDefault("seq"), out int seq);
			Dictionary<string, object> answer;
			try
			{
				Dictionary<string, string> args = JsonSerializer.Deserialize<Dictionary<string, string>>(Decrypt(form.GetValueOrDefault("encrypt", "")));
				lock (State)
				{
					Cookie session = ctx.Request.Cookies["PHPSESSID"];
					Call call = new Call { Args = args, User = session == null ? null : State.SessionUser(session.Value), Context = ctx };
					if (path.session && call.User == null) answer = Answer(1, "msg", "not logged in");
					else answer = (Dictionary<string, object>)path.method.Invoke(this, new object[] { call });
				}
			}
			catch (TargetInvocationException e) when (e.InnerException is KeyNotFoundException || e.InnerException is FormatException)
			{
				answer = Answer(2, "msg", e.InnerException.Message);
			}
			catch (Exception e) when (e is JsonException || e is CryptographicException || e is FormatException || e is ArgumentNullException)
			{
				answer = Answer(6, "msg", "bad request");
			}
			answer["seq"] = (seq + 1).ToString();
			return Encoding.UTF8.GetBytes(Encrypt(JsonSerializer.Serialize(answer)));
		}

		/// <summary>Starts a session for the user: the PHPSESSID cookie of the answer.</summary>
		void StartSession(Call call, User user)
		{
			call.Context.Response.AppendHeader("Set-Cookie", "PHPSESSID=" + State.NewSession(user) + "; path=/");
		}

		static Dictionary<string, string> ParseForm(string body)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string name = eq < 0 ? pair : pair.Substring(0, eq);
				form[Uri.UnescapeDataString(name.Replace('+', ' '))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
			}
			return form;
		}

		static string Encrypt(string text)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = Key;
				return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), Key, PaddingMode.PKCS7));
			}
		}

		static string Decrypt(string text)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = Key;
				return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), Key, PaddingMode.PKCS7));
			}
		}
	}
}
