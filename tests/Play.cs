using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the player in-process, as its standard input would, on a data folder of the test's own.
public static class Play
{
	public static string Data { get; private set; }

	public static void Fresh()
	{
		if (Data != null)
			Directory.Delete(Data, true);
		Data = Directory.CreateTempSubdirectory("harmonica").FullName;
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Data);
	}

	public static string Run(params string[] commands)
	{
		var output = new StringWriter();
		Player.Run(new StringReader(string.Join("\n", commands)), output);
		return output.ToString();
	}

	// The last line that `show` printed for the object of that name.
	public static string Line(string output, string name)
	{
		return output.Split('\n').Last(l => Regex.IsMatch(l, "^ *" + Regex.Escape(name) + " \\("));
	}

	// A 16-bit mono WAV of a sine tone, for `mic`.
	public static string Tone(double hertz, double seconds)
	{
		var path = Path.Combine(Data, hertz + ".wav");
		int n = (int)(seconds * 44100);
		using var w = new BinaryWriter(File.Create(path));
		w.Write("RIFF"u8); w.Write(36 + n * 2); w.Write("WAVEfmt "u8); w.Write(16); w.Write((short)1); w.Write((short)1);
		w.Write(44100); w.Write(88200); w.Write((short)2); w.Write((short)16); w.Write("data"u8); w.Write(n * 2);
		for (int i = 0; i < n; i++)
			w.Write((short)(20000 * Math.Sin(2 * Math.PI * hertz * i / 44100)));
		return path;
	}

	// Starts the tab server stand-in on a free port of this machine and points the game's sites at it.
	public static Process Server()
	{
		var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		var server = Process.Start(new ProcessStartInfo("dotnet", "TabServer.dll --urls " + url) { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true });
		HttpClient.DefaultProxy = new WebProxy(url);
		using var client = new HttpClient();
		for (int i = 0; i < 100; i++)
			try { client.GetStringAsync("http://tabs.example/getPages.php").Wait(); break; }
			catch { System.Threading.Thread.Sleep(100); }
		return server;
	}
}
