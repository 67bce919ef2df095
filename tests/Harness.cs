/*
 * Finds the repository root and built assemblies, then runs two child processes for tests: a
 * server from stubs/Server on a free loopback port with its own temporary data folder, and the
 * game host, which takes scripted input lines on stdin and returns everything it printed. A test
 * starts the server first and passes its url to Game.Run, and disposing it kills the server. Tests
 * in the assembly run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	public static class Paths
	{
		public static readonly string repo = FindRepo();
		static string FindRepo()
		{
			// Walks up from the test binary's folder to the first folder that holds Program.sln,
			// and throws once it passes the file system root.
			for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
				if (File.Exists(Path.Combine(d.FullName, "Program.sln"))) return d.FullName;
			throw new DirectoryNotFoundException("repository root");
		}
		/// <summary>
		/// Matches only forward slashes: a base path like ".../bin/Release/net10.0/" gives Release,
		/// and anything else gives Debug.
		/// </summary>
		static string Configuration { get { return AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug"; } }
		public static string Built(string project_dir, string dll) { return Path.Combine(repo, project_dir, "bin", Configuration, "net10.0", dll); }
		public static string Temp(string name)
		{
			// Adds the first 8 hex characters of a new GUID, so repeated calls with the same name
			// get separate folders.
			string dir = Path.Combine(Path.GetTempPath(), "arbor-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(dir);
			return dir;
		}
		public static int FreePort()
		{
			// Port 0 lets the operating system pick a free port. The listener is stopped right
			// away so the caller can bind that port.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}
	}

	/// <summary>The stand-in server on a free port of this machine, with its own data folder.</summary>
	public sealed class StandInServer : IDisposable
	{
		readonly Process process;
		public readonly string url, config_dir;

		public StandInServer(string config_dir = null)
		{
			this.config_dir = config_dir ?? Path.Combine(Paths.repo, "config");
			int port = Paths.FreePort();
			url = "http://127.0.0.1:" + port;
			var info = new ProcessStartInfo("dotnet", "\"" + Paths.Built("stubs/Server", "ArborServer.dll") + "\"") { RedirectStandardOutput = true, UseShellExecute = false };
			info.Environment["ARBOR_SERVER_PORT"] = port.ToString();
			info.Environment["ARBOR_SERVER_DATA"] = Paths.Temp("server");
			info.Environment["ARBOR_CONFIG_DIR"] = this.config_dir;
			process = Process.Start(info);
			string line;
			// Blocks until a line contains "listening on". A null line means stdout closed before
			// the server said it was listening.
			while ((line = process.StandardOutput.ReadLine()) != null && !line.Contains("listening on")) { }
			if (line == null) throw new InvalidOperationException("the stand-in server did not start");
			// Keeps draining the server's stdout on a background thread so that it never blocks on
			// a full pipe.
			new System.Threading.Thread(() => process.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Kills the whole process tree. The InvalidOperationException thrown when the process has
		/// already exited is ignored.
		/// </summary>
		public void Dispose() { try { process.Kill(true); } catch (InvalidOperationException) { } }
	}

	/// <summary>Starts the game the way a user does (the host), types the lines, and returns what it printed.</summary>
	public static class Game
	{
		public static string Run(string server_url, string data_dir, params string[] lines) { return RunWith("", server_url, data_dir, lines); }

		/// <summary>The same, with more command-line arguments for the host (e.g. "--scene lab_3d_environment", "testingmode").</summary>
		public static string RunWith(string args, string server_url, string data_dir, params string[] lines)
		{
			var info = new ProcessStartInfo("dotnet", "\"" + Paths.Built("host", "host.dll") + "\" --fast --data \"" + data_dir + "\" --server " + server_url + " " + args)
			{ RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false, WorkingDirectory = Paths.repo };
			using (var p = Process.Start(info))
			{
				var output = new System.Text.StringBuilder();
				// These handlers run on pool threads, so each append takes the lock.
				p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
				p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
				p.BeginOutputReadLine();
				p.BeginErrorReadLine();
				// Expands each ToTitle into the 12 lines of to_title and appends "quit", so {"wait
				// 5", ToTitle} writes 14 lines.
				foreach (string line in lines.SelectMany(l => l == ToTitle ? to_title : new[] { l }).Concat(new[] { "quit" })) p.StandardInput.WriteLine(line);
				p.StandardInput.Close();
				// 180000 ms is three minutes. On timeout the host is killed and the output so far
				// goes into the exception.
				if (!p.WaitForExit(180000)) { p.Kill(true); throw new TimeoutException("the game did not quit:\n" + output); }
				// The wait without a timeout also waits for the async output handlers to finish,
				// so the returned text is complete.
				p.WaitForExit();
				lock (output) return output.ToString();
			}
		}

		/// <summary>A line that stands for the way to the title: the pretitle cutscene clicked through (first start) or skipped (later starts).</summary>
		public const string ToTitle = "<through the pretitle cutscene to the title>";
		static readonly string[] to_title = { "until [cutscene] pretitle slide 1", "wait 60", "click skip_button", "wait 45", "click slide_1", "wait 45", "click slide_1", "wait 45", "click slide_1", "wait 45", "click slide_1", "until [scene] title" };

		/// <summary>A server address where nothing listens.</summary>
		public static string Offline { get { return "http://127.0.0.1:" + Paths.FreePort(); } }
	}
}
