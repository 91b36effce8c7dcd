// Options kept across starts, reset progress, and the launch screen's news panel and newsletter with the stand-in news server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test starts the game through the base class. That gives it a fresh data folder, and
/// StartGame clears the shared statics before the host's start.
/// </summary>
public class OptionsAndNewsTests : GameTest
{
	[Fact]
	public void ReboundKeyAndChosenQualityAreBackAfterRestart()
	{
		// The second StartGame below uses the same data folder, because that folder stays fixed
		// for the whole test instance. So the options set on this first run are the ones read
		// back.
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedOptionsButton");
		// Row 3 is the Left action: its first button, then the new key.
		Program.Command("click 3/btn_0");
		// The key is sent while the row's first button is waiting for input. The label check after
		// the restart expects it to read "A".
		Program.Command("key A");
		// This steps quality back once from where the options start. The assertion below expects
		// QualitySettings.names[Length - 2], so with six names it expects index 4.
		Program.Command("click NGUIScreen_Options.onClickQuality_Prev");
		Program.Command("click NGUIScreen_Options.OnScreenExit");

		// This restarts on the same folder. The inventory flag, item lookup, pickup pools and
		// store are cleared first, so the checks below follow a full load sequence.
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedOptionsButton");
		NGUIScreen_Options options = NGUIManager.Instance().screen_Options;
		// The path goes down to row 3, then its first button, then that button's label child.
		Assert.Equal("A", options.inputButtonList.transform.Find("3/btn_0/label").GetComponent<UILabel>().text);
		Assert.Equal(QualitySettings.names[QualitySettings.names.Length - 2], options.qualityLabel.text);

		// A is Left now: it steers the ship as LeftArrow did.
		Assert.Equal(-1f, PressedAxis(KeyCode.A));
		// A must also have replaced the old key and not just been added: LeftArrow alone must now
		// give 0 on the axis.
		Assert.Equal(0f, PressedAxis(KeyCode.LeftArrow));
	}

	/// <summary>
	/// This presses one key, reads the "Horiz" axis through cInput without stepping a frame, then
	/// releases the key. No key stays held for the next read or test.
	/// </summary>
	static float PressedAxis(KeyCode key)
	{
		Input.SetKey(key, true);
		float value = cInput.GetAxis("Horiz");
		Input.SetKey(key, false);
		return value;
	}

	[Fact]
	public void ResetProgressClearsAPlayedRoundsHighScore()
	{
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedPlayButton");
		// Waits for the first round's stats to reach the save. The high score must be above zero,
		// or the reset below would show no change.
		Program.Run(300f, () => SaveGame.GetLong("RoundsPlayed") == 1);
		Assert.True(SaveGame.GetLong("BasicHighscore") > 0);
		Program.Run(10f);
		Program.Command("click NGUIManager.OnClickHintOK");
		Program.Command("click HomeBtn");

		Program.Command("click Options");
		// Reset asks for confirmation, so the file is read only after OK.
		Program.Command("click ResetButton");
		Program.Command("click OK");
		// This reads the save file from disk instead of using the SaveGame getters. It checks what
		// was written, not what is held in memory.
		Dictionary<string, object> save = SaveGame.KeyListToDictionary(SaveGame.ParseLoadedBytes(File.ReadAllBytes(Path.Combine(dir, "save"))));
		Assert.Equal(0L, save["BasicHighscore"]);
		Assert.Equal(0L, save["RoundsPlayed"]);
	}

	[Fact]
	public void NewsPanelListsTheItemsFromTheNewsServerAndTheNewsletterRecordsTheAddress()
	{
		string news = Path.Combine(dir, "news.json");
		Directory.CreateDirectory(dir);
		// The feed has two items under "rts" and an empty "other". The panel is expected to show
		// headline then text for each item, which makes four labels in order.
		File.WriteAllText(news, "{\"rts\": [{\"id\": \"1\", \"headline\": \"New world\", \"text\": \"Fly it now.\", \"linkurl\": \"\", \"imageurl\": \"\"},"
			+ " {\"id\": \"2\", \"headline\": \"Editor\", \"text\": \"Build your own.\", \"linkurl\": \"\", \"imageurl\": \"\"}], \"other\": []}");
		// Binding port 0 lets the OS pick a free loopback port. The listener is stopped after
		// reading the port so NewsServer can bind that number.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		NewsServer server = new NewsServer(port, news, Path.Combine(dir, "subscribers.txt"));
		server.Start();
		// This is set before StartGame so the game's requests go to the local server. It is
		// cleared in finally because environment variables are process-wide and would leak into
		// later tests.
		Environment.SetEnvironmentVariable("GAME_NET_REDIRECT", "http://127.0.0.1:" + port);
		try
		{
			StartGame();
			// Gives the news request one second of game time to finish and fill the panel.
			Program.Run(1f);
			string[] shown = NGUIManager.Instance().screen_Launch.mNewNewsFeed.GetComponentsInChildren<UILabel>().Select(l => l.text).ToArray();
			Assert.Equal(new[] { "New world", "Fly it now.", "Editor", "Build your own." }, shown);

			Program.Command("click NewsletterBtn");
			Program.Command("type ann@example.org");
			Program.Command("click OK");
			Assert.StartsWith("Thanks for subscribing", NGUIManager.Instance().dialogScreen.msg.text);
			// The subscription is checked in two places: the dialog text, and the server's file,
			// which holds the address followed by a newline.
			Assert.Equal("ann@example.org\n", File.ReadAllText(Path.Combine(dir, "subscribers.txt")));
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_NET_REDIRECT", null);
			server.Stop();
		}
	}

	[Fact]
	public void WirelessPadProfileShowsItsButtonGlyphs()
	{
		StartGame();
		Program.Command("click NGUIScreen_Launch.OnClickedOptionsButton");
		// Two Next clicks move the profile to the wireless pad named below.
		Program.Command("click NGUIScreen_Options.onClickProfile_Next");
		Program.Command("click NGUIScreen_Options.onClickProfile_Next");
		Transform rows = NGUIManager.Instance().screen_Options.inputButtonList.transform;
		Assert.Equal("XBOX One (Wireless)", NGUIManager.Instance().screen_Options.controllerProfileLabel.text);
		// Row 0 is Jump, row 7 Pause.
		Assert.Equal("[c][FFFFFF]360_a[-][/c]", rows.Find("0/btn_1/label").GetComponent<UILabel>().text);
		Assert.Equal("[c][FFFFFF]360_Alt_Start[-][/c]", rows.Find("7/btn_1/label").GetComponent<UILabel>().text);
	}
}
