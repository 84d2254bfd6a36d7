// Stand-in for the STUM game server and its asset storage (not rebuilt: a plain server that lets the
// client run). An HttpListener on 127.0.0.1 that serves the files of data/ under the paths ZGameURL
// names; a chart bundle (<ID>.unity3d) and DATA.unity3d are zipped from the folder of that name.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameServer
{
	public sealed partial class StumServer : IDisposable
	{
		public const int DefaultPort = 39520;

		// the hosts that ZGameURL names, which WWW_HOSTS sends here
		static readonly string[] Hosts = { "ssproxy.ucloudbiz.olleh.com", "game-server.example", "test.game-server.example" };

		readonly HttpListener m_Listener = new HttpListener();
		readonly Thread m_Thread;

		public int Port { get; }
		public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
		public static string DataFolder { get { return Path.Combine(AppContext.BaseDirectory, "GameServerData"); } }
		readonly string m_Data;

		/// <summary>The WWW_HOSTS setting that sends the client's hosts to this server.</summary>
		public string HostsSetting { get { return string.Join(",", Array.ConvertAll(Hosts, h => h + "=" + BaseUrl)); } }

		/// <summary>Starts on the port, or on a free one when the port is 0, serving the asset files of a folder.</summary>
		public StumServer(int port = DefaultPort, string dataFolder = null)
		{
			m_Data = dataFolder ?? DataFolder;
			State = new State(m_Data);
			if (port == 0)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Port = port;
			m_Listener.Prefixes.Add(BaseUrl + "/");
			m_Listener.Start();
			m_Thread = new Thread(Serve) { IsBackground = true, Name = "StumServer" };
			m_Thread.Start();
		}

		void Serve()
		{
			while (m_Listener.IsListening)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = m_Listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
			}
		}

		void Handle(HttpListenerContext ctx)
		{
			try
			{
				string path = ctx.Request.Url.AbsolutePath;
				byte[] body = path.EndsWith(".php") ? HandlePhp(ctx) : path.StartsWith(PhotoPath) ? ReadPhoto(Path.GetFileNameWithoutExtension(path))
					: path.StartsWith(ReplayPath) ? ReadReplay(Path.GetFileNameWithoutExtension(path))
					: path.StartsWith(MailPath) ? OpenMailLink(Path.GetFileName(path)) : ReadAsset(Path.GetFileName(path));
				if (body == null) ctx.Response.StatusCode = 404;
				else ctx.Response.OutputStream.Write(body, 0, body.Length);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[server] " + e);
				ctx.Response.StatusCode = 500;
			}
			finally
			{
				ctx.Response.Close();
			}
		}

		byte[] ReadAsset(string name)
		{
			string file = Path.Combine(m_Data, name);
			if (File.Exists(file)) return File.ReadAllBytes(file);
			string folder = Path.Combine(m_Data, Path.GetFileNameWithoutExtension(name));
			if (Path.GetExtension(name) != ".unity3d" || !Directory.Exists(folder)) return null;
			using (MemoryStream ms = new MemoryStream())
			{
				using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
					foreach (string f in Directory.GetFiles(folder))
						zip.CreateEntryFromFile(f, Path.GetFileName(f));
				return ms.ToArray();
			}
		}

		public void Dispose()
		{
			m_Listener.Close();
		}
	}
}
