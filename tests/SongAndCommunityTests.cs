/*
 * Plays songs to the end on the harp and arcade screens and checks misses, scores and note motion,
 * then tests community tabs against the tab server process from Play.Server. The score tests time
 * a song with waits and either feed a long 523.25 Hz tone, which is read as hole 4, or give no
 * tone so every note is missed. The community tests add tabs and ratings straight through the
 * server's pages, run the player against them, and read getTabs.php to see what the player posted
 * or deleted. Each server is killed in finally, so a failed assertion leaves no process running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class SongTests
{
	// My song "My Tune" with these tabs, chosen in the song selector, then the harp opened with it.
	static string[] Pick(string tabs, string harp)
	{
		File.WriteAllText(Path.Combine(Play.Data, "My_Tune.txt"), tabs);
		File.WriteAllText(Path.Combine(Play.Data, "mysongs.txt"), "My Tune");
		// The commands are returned rather than run, so a test can append its own and run all of
		// them as one script.
		return ["click openSongSelector", "click GetMySongs", "select My Tune", "click " + harp];
	}

	// Each `show`'s screen, in order.
	internal static string[] Shows(string output) => Regex.Split(output, "^scene ", RegexOptions.Multiline)[1..];

	/// <summary>
	/// Lists each falling note as x, y and tag; for example, "-535, 250 4" is hole 4 at x -535.
	/// </summary>
	static string Notes(string show) => string.Join(" ", Regex.Matches(show, @"note\(Clone\) \((.*?)\) tag (\S+)").Select(m => m.Groups[1] + " " + m.Groups[2]));

	[Fact]
	public void MySongPlayedRightScoresEveryNoteAndKeepsTheBestScoreOverASilentRun()
	{
		Play.Fresh();
		// The 16-second tone outlasts the three-note song, and 15 s is enough to reach the game
		// over screen.
		var o = Play.Run([.. Pick("2x4 2x4 2x4", "openHarpWithSong"), "mic " + Play.Tone(523.25, 16), "wait 15", "show"]);
		Assert.Matches("\ngameOver \\(", o);
		Assert.Equal("txtMissed (0, 0) \"0\"", Play.Line(o, "txtMissed"));
		Assert.EndsWith("\"Score: 3\"", Play.Line(o, "gameOverCurrentScore"));
		Assert.EndsWith("\"Best Score: 3\"", Play.Line(o, "gameoverBestScore"));
		// The best score is kept under the song's name followed by 1.
		Assert.Equal(3, PlayerPrefs.GetInt("My Tune1"));
		// A second run with no tone misses all 3 notes and scores 0, while the best score stays 3.
		o = Play.Run("click openHarpWithSong", "wait 15", "show");
		Assert.Equal("txtMissed (0, 0) \"3\"", Play.Line(o, "txtMissed"));
		Assert.EndsWith("\"Score: 0\"", Play.Line(o, "gameOverCurrentScore"));
		Assert.EndsWith("\"Best Score: 3\"", Play.Line(o, "gameoverBestScore"));
		Assert.Equal(3, PlayerPrefs.GetInt("My Tune1"));
	}

	[Fact]
	public void FahretHinPlaysFromItsTextAssetAndItsRestIsNeitherANoteNorCounted()
	{
		Play.Fresh();
		// The song comes from the built-in text asset, not from a tab file.
		var o = Play.Run("click setDifficultyHard", "click openSongSelector", "select Fahret Hin", "click openHarpWithSong", "wait 21", "show");
		Assert.Equal("song (0, 0) \"Fahret Hin\"", Play.Line(o, "song"));
		// With no tone, every counted note is missed: 26 in all.
		Assert.Equal("txtMissed (0, 0) \"26\"", Play.Line(o, "txtMissed"));
		Assert.EndsWith("\"Score: 0\"", Play.Line(o, "gameOverCurrentScore"));
	}

	[Fact]
	public void EachDifficultyGivesItsTempoAndSpeed()
	{
		Play.Fresh();
		// Each difficulty gets its own run on the same folder, so only the difficulty changes
		// between them.
		var notes = new[] { "Easy", "Medium", "Hard" }.Select(d => Notes(Play.Run("click setDifficulty" + d, "click openHarpWithSong", "wait 2", "show")));
		// After 2 s the lead note is at x -535 on easy, -502 on medium and -435 on hard, and hard
		// already shows a third note.
		Assert.Equal(new[] { "-535, 250 4 -633.4, 250 5", "-502, 250 4 -601.6, 250 5", "-435, 250 4 -532.9, 250 5 -630.7, 250 6" }, notes);
	}

	[Fact]
	public void RepeatLoopsTheSongUntilPressedAgain()
	{
		Play.Fresh();
		// With repeat on, the two-note song loops, so after 3.5 s three hole-4 notes are on
		// screen. Turning repeat off lets the song end, with 4 missed and a score of 0.
		var s = Shows(Play.Run([.. Pick("2x4 2x4", "openHarpWithSong"), "click repeatPressed", "wait 3.5", "show", "click repeatPressed", "show", "wait 13", "show"]));
		Assert.Equal("-330.2, 250 4 -428.6, 250 4 -577.6, 250 4", Notes(s[0]));
		Assert.EndsWith("grey", Play.Line(s[0], "btnRepeat"));
		Assert.EndsWith("white", Play.Line(s[1], "btnRepeat"));
		Assert.Equal("txtMissed (0, 0) \"4\"", Play.Line(s[2], "txtMissed"));
		Assert.EndsWith("\"Score: 0\"", Play.Line(s[2], "gameOverCurrentScore"));
	}

	[Fact]
	public void ArcadeDropsEachNoteInItsHolesLaneAndScoresIt()
	{
		Play.Fresh();
		var s = Shows(Play.Run([.. Pick("2x4 2x5", "openHarpArcadeWithSong"), "mic " + Play.Tone(523.25, 10), "wait 2", "show", "wait 7", "show"]));
		// Each hole has its own lane: hole 4 falls at x -214 and hole 5 at x -72. The hole-4 tone
		// scores the first note and misses the second.
		Assert.Equal("-214, 117 4 -72, 215.4 5", Notes(s[0]));
		Assert.Equal("txtMissed (0, 0) \"1\"", Play.Line(s[1], "txtMissed"));
		Assert.EndsWith("\"Score: 1\"", Play.Line(s[1], "gameOverCurrentScore"));
	}
}

public class CommunityTests
{
	/// <summary>
	/// Takes the label on the line after each song button.
	/// </summary>
	static string Songs(string show) => string.Join(",", Regex.Matches(show, "songButton\\(Clone\\).*\\n.*\"(.*)\"").Select(m => m.Groups[1].Value));

	static string Post(string page, params string[] f)
	{
		using var client = new HttpClient();
		// Pairs the arguments as name, value, name, value; an odd last argument is dropped.
		var form = new FormUrlEncodedContent(Enumerable.Range(0, f.Length / 2).Select(i => KeyValuePair.Create(f[2 * i], f[2 * i + 1])));
		// The request goes through the default proxy that Play.Server set, so the game's site
		// reaches the local server.
		return client.PostAsync("http://tabs.example/" + page, form).Result.Content.ReadAsStringAsync().Result;
	}

	/// <summary>
	/// The hash field sent with adds and ratings: the lowercase hex MD5 of the text plus a fixed
	/// suffix.
	/// </summary>
	static string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s + "YOUR_SECRET_KEY")));

	/// <summary>
	/// Adds a tab from contributor Ann in key C, from device other unless another is given.
	/// </summary>
	static void Add(string name, string tabs, string device = "other") => Post("addTab.php", "tab_name", name, "tab_data", tabs, "tab_contributer", "Ann", "tab_key", "C", "device_id", device, "hash", Md5(name));

	/// <summary>
	/// Two commands in one string; Run joins its arguments with newlines, so this reads as two
	/// lines.
	/// </summary>
	const string Community = "click openSongSelector\nclick OpenCommunity";

	[Fact]
	public void SharingFromTheEditorPostsTheTabOrOffersToSaveItHereWhenTheServerFails()
	{
		Play.Fresh();
		string[] share = ["click openSongSelector", "click OpenTabEdtor", "click addMeToTab 4", "type txtTabName Blow", "click showSaveWindow", "click save2Community", "show"];
		var server = Play.Server();
		try
		{
			var o = Play.Run(share);
			Assert.DoesNotMatch("\n(saveWindow|errorWindow) \\(", o);
			// With the server up, sharing posts the tab with the player's contributor name, key C
			// and this machine's device id, and no save or error window stays open.
			Assert.Contains("\"tab_data\":\"2x4\",\"tab_name\":\"Blow\",\"tab_contributer\":\"harp hero user\",\"tab_key\":\"C\"", Post("getTabs.php"));
			Assert.Contains("\"device_id\":\"" + SystemInfo.deviceUniqueIdentifier + "\"", Post("getTabs.php"));
		}
		finally { server.Kill(); }
		// After the kill, requests go to loopback port 1, so sharing gets no answer.
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:1");
		// The error window takes a name and saves the tab here, writing Blow.txt and listing Blow
		// in mysongs.txt.
		var s = SongTests.Shows(Play.Run([.. share, "type txtTabNameError Blow", "click saveSongErrWindow", "show"]));
		Assert.Matches("\nerrorWindow \\(", s[0]);
		Assert.DoesNotMatch("\n(saveWindow|errorWindow) \\(", s[1]);
		Assert.Equal("2x4", File.ReadAllText(Path.Combine(Play.Data, "Blow.txt")));
		Assert.Equal("Blow", File.ReadAllText(Path.Combine(Play.Data, "mysongs.txt")));
	}

	[Fact]
	public void TheListPagesByTenAndSearchesByName()
	{
		Play.Fresh();
		var server = Play.Server();
		try
		{
			// Twelve tabs: Song 1 to 11, then Blues.
			for (int i = 1; i <= 11; i++)
				Add("Song " + i, "2x4");
			Add("Blues", "2x4");
			var s = SongTests.Shows(Play.Run(Community, "show", "click Next", "show", "click Next", "show", "click Back", "show", "type textSong2Search Blu", "click SearchSong", "show", "type textSong2Search", "click SearchSong", "show"));
			var first = string.Join(",", Enumerable.Range(1, 10).Select(i => "Song " + i));
			// Pages of ten: Next shows the last two, a second Next stays there, and Back returns.
			// Searching Blu finds Blues, and an empty search keeps that result.
			Assert.Equal(new[] { first, "Song 11,Blues", "Song 11,Blues", first, "Blues", "Blues" }, s.Select(Songs));
		}
		finally { server.Kill(); }
	}

	[Fact]
	public void SelectingATabShowsItsDetailsOpensItInTheEditorAndOnlyThisDevicesTabsCanBeDeleted()
	{
		Play.Fresh();
		var server = Play.Server();
		try
		{
			Add("Mine", "2x4 4x-5", SystemInfo.deviceUniqueIdentifier);
			Add("Theirs", "2x4");
			// Tab ids follow adding order, so id 2 is Theirs; ratings 3 and 4 give 3.5 from 2
			// raters.
			Post("setRating.php", "tab_id", "2", "tab_rating", "3", "device_id", "x", "hash", Md5("x"));
			Post("setRating.php", "tab_id", "2", "tab_rating", "4", "device_id", "x", "hash", Md5("x"));
			var o = Play.Run(Community, "select Theirs", "show", "click DeleteSong");
			Assert.EndsWith("\"Posted by: Ann\"", Play.Line(o, "contributer"));
			Assert.EndsWith("\"Rating: 3.5\"", Play.Line(o, "rating"));
			Assert.EndsWith("\"Rated by 2 heroes\"", Play.Line(o, "ratedBy"));
			// Another device's tab has a grey delete button, and DeleteSong leaves it in place as
			// the current song.
			Assert.EndsWith("grey", Play.Line(o, "btnDelete"));
			Assert.Equal("Theirs", PlayerPrefs.GetString("song"));
			// Mine is opened in the editor, then deleted after Escape and a new trip to the
			// community list.
			var s = SongTests.Shows(Play.Run(Community, "select Mine", "show", "click OpenTabEdtor", "show", "key Escape", Community, "select Mine", "click DeleteSong", "show"));
			Assert.EndsWith("\"Rating: 0\"", Play.Line(s[0], "rating"));
			Assert.EndsWith("\"Rated by 0 heroes\"", Play.Line(s[0], "ratedBy"));
			Assert.EndsWith("white", Play.Line(s[0], "btnDelete"));
			Assert.Equal("2x4,4x-5", string.Join(",", Regex.Matches(s[1], "\n    Text.*\"(.*)\"").Select(m => m.Groups[1].Value)));
			Assert.Equal("Theirs", Songs(s[2]));
			Assert.DoesNotContain("Mine", Post("getTabs.php"));
			// Deleting the current song makes Fahret Hin the current song.
			Assert.Equal("Fahret Hin", PlayerPrefs.GetString("song"));
		}
		finally { server.Kill(); }
	}

	[Fact]
	public void ACommunitySongPlayedToTheEndAsksForARatingThatReachesTheServer()
	{
		Play.Fresh();
		var server = Play.Server();
		try
		{
			Add("Hum", "2x4");
			// With no tone, the one-note tab ends within 14 s with that note missed, and the
			// rating screen shows.
			var s = SongTests.Shows(Play.Run(Community, "select Hum", "click openHarpWithSong", "wait 14", "show", "click SetRating 3", "click SubmitRating", "show"));
			Assert.Matches("\nratingScreen \\(", s[0]);
			Assert.Equal("txtMissed (0, 0) \"1\"", Play.Line(s[0], "txtMissed"));
			// After SetRating 3, rate1 to rate3 print white and rate4 grey.
			Assert.Equal(new[] { "white", "white", "white", "grey" }, new[] { 1, 2, 3, 4 }.Select(i => Play.Line(s[1], "rate" + i).Split(' ').Last()));
			Assert.DoesNotMatch("\nratingScreen \\(", s[1]);
			// The server holds a rating of 3 from one rater.
			Assert.Contains("\"tab_rating\":3,\"tab_raters\":1", Post("getTabs.php"));
		}
		finally { server.Kill(); }
	}
}
