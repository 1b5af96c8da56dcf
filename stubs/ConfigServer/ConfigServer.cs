// Stand-in for the game's config server, which is not rebuilt: an HTTP listener on loopback that
// answers /getplatformconfig with the entry for the requesting device from its own small JSON file
// (platforms.json beside this file, copied to the output), or an empty entry, and records the
// /finishedlevel telemetry. It prints a line, the path and the body, for each request it answers or
// records. The start program and the tests point SERVER_URL at it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

public static class ConfigServer
{
	static HttpListener s_listener;
	public static string url;
	public static readonly List<string> finishedLevels = new List<string>();
	public static string platformsFile = Path.Combine(AppContext.BaseDirectory, "platforms.json");

	public static void Start()
	{
		if (s_listener != null) return;
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		url = "http://127.0.0.1:" + port;
		s_listener = new HttpListener();
		s_listener.Prefixes.Add(url + "/");
		s_listener.Start();
		new Thread(Serve) { IsBackground = true }.Start(s_listener);
	}

	public static void Stop()
	{
		if (s_listener == null) return;
		s_listener.Close();
		s_listener = null;
	}

	static void Serve(object state)
	{
		var listener = (HttpListener)state;
		while (listener.IsListening)
		{
			HttpListenerContext ctx;
			try { ctx = listener.GetContext(); }
			catch (Exception) { return; }
			string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
			string answer = "";
			if (ctx.Request.Url.AbsolutePath == "/finishedlevel")
				lock (finishedLevels) finishedLevels.Add(body);
			else if (ctx.Request.Url.AbsolutePath == "/getplatformconfig")
				answer = PlatformConfig(body);
			else
				ctx.Response.StatusCode = 404;
			if (ctx.Response.StatusCode != 404)
				Console.WriteLine("config server: " + ctx.Request.Url.AbsolutePath + " " + body);
			byte[] bytes = Encoding.UTF8.GetBytes(answer);
			ctx.Response.ContentType = "application/json";
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}
	}

	// The entry of the file whose device and graphics device match the request's, else an empty one.
	static string PlatformConfig(string request)
	{
		string device = "", graphics = "";
		try
		{
			using (JsonDocument req = JsonDocument.Parse(request))
			{
				JsonElement e;
				if (req.RootElement.TryGetProperty("device", out e)) device = e.GetString();
				if (req.RootElement.TryGetProperty("graphicsDevice", out e)) graphics = e.GetString();
			}
		}
		catch (JsonException) { }
		if (File.Exists(platformsFile))
		{
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(platformsFile)))
			{
				foreach (JsonElement entry in doc.RootElement.GetProperty("devices").EnumerateArray())
				{
					if (entry.GetProperty("device").GetString() == device && entry.GetProperty("graphicsDevice").GetString() == graphics)
						return entry.GetRawText();
				}
			}
		}
		return "{}";
	}
}
