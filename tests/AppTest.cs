// Shared helper: each test gets a fresh scene (as example/ builds it), its own APP_DATA, and, when
// asked, the loopback server run in-process on a free port with a fresh copy of its data.
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class AppTest : IDisposable
{
	protected readonly string appData = Directory.CreateTempSubdirectory("app-data").FullName;
	protected StringWriter console = new StringWriter();
	WebApplication server;

	protected AppTest(bool withServer = false, string gps = null)
	{
		Environment.SetEnvironmentVariable("APP_DATA", appData);
		Environment.SetEnvironmentVariable("GPS", gps);
		Console.SetOut(console);
		if (withServer)
		{
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			server = StubServer.Build(url, Path.Combine(AppContext.BaseDirectory, "data.json"));
			server.StartAsync().Wait();
			Environment.SetEnvironmentVariable("WWW_SERVER", url);
		}
		Start();
	}

	/// <summary>A new start of the app on the same APP_DATA (what was saved is kept).</summary>
	protected void Start()
	{
		Scene.Load();
		Do("wait 0.1");
	}

	protected static string Do(string line) => Host.Do(line);
	protected static void Wait(double seconds) => Host.Do("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
	protected static string Screen() => Host.Do("screen");
	protected static List<string> Said => EngineHost.said;
	protected static T Get<T>(string path) => Host.Find(path).GetComponent<T>();
	protected static bool Shown(string path) => GameObject.Find(path) != null;

	/// <summary>A 20-byte gyro packet: nine samples of the same raw value.</summary>
	protected static string Packet(short raw) => "01" + string.Concat(Enumerable.Repeat(((ushort)raw).ToString("X4"), 9)) + "00";

	/// <summary>The sensor (found if it isn't yet) sends two packets of full movement: a fish on.</summary>
	protected static void FishOn(string id = "AA:01")
	{
		Do("ble appear " + id);
		Do("ble send " + id + " " + Packet(8192));
		Do("ble send " + id + " " + Packet(8192));
	}

	public void Dispose()
	{
		Assert.Empty(EngineHost.errors);
		server?.StopAsync().Wait();
		Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
	}
}
