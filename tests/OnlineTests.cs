using System.Collections.Generic;
using System.Net.Http;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>Online services: the websocket (J86), analytics (J91), browser tabs and S3 uploads (J93).</summary>
	public class OnlineTests
	{
		// J86 and J91 from the start: the websocket connects to the stand-in and logs its welcome; analytics events are printed.
		[Fact]
		public void WebsocketConnectsAndAnalyticsArePrinted()
		{
			using (var server = new StandInServer())
			{
				// The run lasts from initialization to the framerate report. The websocket and
				// analytics lines must be logged within that span.
				string output = Game.Run(server.url, Paths.Temp("data"), "until Initialization Complete", "until 1800 _framerate");
				Assert.Contains("ADDRESS : wss://calmetec-api.example/ws", output);
				Assert.Contains("WS : MSG [{\"type\":\"welcome\"", output);
				Assert.Contains("[analytics] first_interaction", output);
				Assert.Contains("[analytics] LinuxPlayer_framerate framerate_loading=", output);
			}
		}
	}

	[Collection("booted")]
	public class OnlineServiceTests
	{
		readonly BootedGame game;
		public OnlineServiceTests(BootedGame game) { this.game = game; }

		// J91: a packet goes out as a custom event named by its type, with the packet's fields.
		[Fact]
		public void AnalyticsPacketIsSentAsACustomEvent()
		{
			// The packet's JSON fields are printed as key=value pairs joined by ", ".
			ArborAnalyticsManager.SendAnalyticsPacket("defeat", "{\"stage\":\"s1\",\"wave\":3}");
			Assert.Contains("[analytics] defeat stage=s1, wave=3", game.Log);
		}

		// J93: a tab opens through Application.OpenURL; an upload lands in the stand-in's S3 bucket.
		[Fact]
		public void TabsOpenAndUploadsReachS3()
		{
			ArborWebGLUtilities.DoOpenTab("https://discord.example/invite");
			Assert.Contains("[OpenURL] https://discord.example/invite", game.Log);
			ArborAWS.UploadToS3("{\"hello\":1}", "fenneto-calmetec2", "esc/test_upload.json");
			// The upload completes asynchronously, so the test waits for its log line.
			Assert.True(game.RunUntil(() => game.Log.Contains("Uploaded [fenneto-calmetec2/esc/test_upload.json]")), game.Log);
			using (var http = new HttpClient())
				Assert.Equal("{\"hello\":1}", http.GetStringAsync(game.server.url + "/fenneto-calmetec2/esc/test_upload.json").Result);
		}
	}
}
