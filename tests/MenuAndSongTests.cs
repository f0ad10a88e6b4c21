/*
 * Tests the Menu and the song selector through Play.Run scripts, setting the start state by
 * seeding the data folder with playerprefs.json and song files. The player runs in-process, so
 * after a run the test reads the same PlayerPrefs to check what was saved, and it can also set
 * them to prepare the next run. My songs are a mysongs.txt list of names, one per line, plus one
 * tab file per song with underscores for spaces (My Tune lives in My_Tune.txt). Tabs read as
 * length x hole, and the editor draws each one 50 units wide per length unit, 10 apart.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class MenuTests
{
	// A new data folder whose prefs are the JSON given.
	internal static void Seed(string prefs)
	{
		Play.Fresh();
		// Written after Fresh, so the player starts on the new folder with exactly these prefs.
		File.WriteAllText(Path.Combine(Play.Data, "playerprefs.json"), prefs);
	}

	[Fact]
	public void WelcomeOnAFirstStartOnlyAndTheChosenDifficultyIsGreyAndKept()
	{
		Play.Fresh();
		// Three screens: first start, after medium, after hard. Only the chosen difficulty's
		// button is grey, and easy is the default.
		var shows = Play.Run("show", "click setDifficultyMedium", "show", "click setDifficultyHard", "show").Split("scene ");
		Assert.Contains("WelcomeScreen (", shows[1]);
		Assert.Contains("easyBtn (0, 0) grey", shows[1]);
		Assert.Contains("easyBtn (0, 0) white\nmediumBtn (0, 0) grey\nhardBtn (0, 0) white", shows[2]);
		Assert.Contains("easyBtn (0, 0) white\nmediumBtn (0, 0) white\nhardBtn (0, 0) grey", shows[3]);
		// Hard is stored as 3, and easy, below, as 1.
		Assert.Equal(3, PlayerPrefs.GetInt("difficulty"));
		// A tutorialPhase of 1 marks the tutorial as seen, so the next start skips the welcome and
		// still shows the saved hard choice.
		PlayerPrefs.SetInt("tutorialPhase", 1);
		PlayerPrefs.Save();
		shows = Play.Run("show", "click setDifficultyMedium", "click setDifficultyEasy", "show").Split("scene ");
		Assert.DoesNotContain("WelcomeScreen", shows[1]);
		Assert.Contains("hardBtn (0, 0) grey", shows[1]);
		Assert.Contains("easyBtn (0, 0) grey\nmediumBtn (0, 0) white\nhardBtn (0, 0) white", shows[2]);
		Assert.Equal(1, PlayerPrefs.GetInt("difficulty"));
	}

	// The menu opened on those prefs: whether the rating prompt shows, and the page counter after.
	static (bool, int) Prompt(string prefs)
	{
		Seed(prefs);
		// The prompt counts as shown when the single `show` lists a ratingScreen object.
		var shown = Play.Run("show").Contains("ratingScreen (");
		return (shown, PlayerPrefs.GetInt("pagecounter"));
	}

	[Fact]
	public void RatingPromptOnTheTwentyFirstVisitOfAPlayerWhoHasNotRated()
	{
		// From 1 and 20, the counter rises by one with no prompt. From 21 and 41, it stays put and
		// the prompt shows. A tutorialPhase of 0 or a rated of 1 blocks the prompt, and the
		// counter stays at 21.
		Assert.Equal((false, 2), Prompt("{\"tutorialPhase\":1,\"pagecounter\":1}"));
		Assert.Equal((false, 21), Prompt("{\"tutorialPhase\":1,\"pagecounter\":20}"));
		Assert.Equal((true, 21), Prompt("{\"tutorialPhase\":1,\"pagecounter\":21}"));
		Assert.Equal((true, 41), Prompt("{\"tutorialPhase\":1,\"pagecounter\":41}"));
		Assert.Equal((false, 21), Prompt("{\"tutorialPhase\":0,\"pagecounter\":21}"));
		Assert.Equal((false, 21), Prompt("{\"tutorialPhase\":1,\"pagecounter\":21,\"rated\":1}"));
	}

	[Fact]
	public void RatingAnswersRateNeverAndLater()
	{
		var prompt = "{\"tutorialPhase\":1,\"pagecounter\":21}";
		// Each answer gets a fresh folder at the 21st visit, so all three start alike.
		Seed(prompt);
		var output = Play.Run("click RateThisApp", "show");
		// Rating opens the store page, closes the prompt and sets rated to 1. Never sets rated to
		// 1 without opening anything.
		Assert.Contains("[opened market://details?id=com.example.musicapp.light]", output);
		Assert.DoesNotContain("ratingScreen", output);
		Assert.Equal(1, PlayerPrefs.GetInt("rated"));
		Seed(prompt);
		output = Play.Run("click NeverRateThisApp", "show");
		Assert.DoesNotContain("[opened", output);
		Assert.DoesNotContain("ratingScreen", output);
		Assert.Equal(1, PlayerPrefs.GetInt("rated"));
		Seed(prompt);
		Assert.DoesNotContain("ratingScreen", Play.Run("click RateThisAppLater", "show"));
		// Later leaves rated at 0 and moves the counter from 21 to 22; the next visit goes to 23
		// with no prompt.
		Assert.Equal((0, 22), (PlayerPrefs.GetInt("rated"), PlayerPrefs.GetInt("pagecounter")));
		Assert.Equal((false, 23), (Play.Run("show").Contains("ratingScreen"), PlayerPrefs.GetInt("pagecounter")));
	}

	[Fact]
	public void FullVersionWindowKeyAndEscapeQuits()
	{
		Seed("{\"tutorialPhase\":1}");
		var shows = Play.Run("show", "click ShowGetFullVersionWindow", "show", "click HideGetFullVersionWindow", "show", "click SetKey a", "key Escape", "click openSongSelector", "show").Split("scene ");
		// Four parts: the text before the first `show` plus three screens. Escape on the Menu
		// quits, so the final `show` never prints.
		Assert.Equal(4, shows.Length);
		Assert.DoesNotContain("getFullVersionWindow", shows[1] + shows[3]);
		Assert.Contains("getFullVersionWindow (", shows[2]);
		// SetKey stores the key as the string a.
		Assert.Equal("a", PlayerPrefs.GetString("key"));
	}
}

public class SongSelectorTests
{
	static string F(string name) => Path.Combine(Play.Data, name);

	static void MySongs()
	{
		// Two of my songs: My Tune with two tabs and Other Tune with one.
		MenuTests.Seed("{\"tutorialPhase\":1,\"communitysong\":1}");
		File.WriteAllText(F("mysongs.txt"), "My Tune\nOther Tune");
		File.WriteAllText(F("My_Tune.txt"), "2x4 4x-4");
		File.WriteAllText(F("Other_Tune.txt"), "2x1");
	}

	// The song buttons of each `show`, in order.
	static string[] Songs(string output)
	{
		// Skip(1) drops the text before the first screen. Each song label is a Text line indented
		// four spaces, and its quoted text is kept; a screen with no songs gives one empty string.
		return output.Split("scene ").Skip(1).Select(s => string.Join(",", Regex.Matches(s, "\n    Text .*\"(.*)\"").Select(m => m.Groups[1].Value))).ToArray();
	}

	[Fact]
	public void EachListShowsItsSongsOneARow()
	{
		Play.Fresh();
		// A fresh folder has no mysongs.txt, so My Songs is empty.
		Assert.Equal([""], Songs(Play.Run("click openSongSelector", "click GetMySongs", "show")));
		MySongs();
		var output = Play.Run("click openSongSelector", "show", "click GetPracticeSongs", "show", "click GetBluesSongs", "show", "click GetMySongs", "show", "click GetMelodies", "show");
		var melodies = "Fahret Hin,Ode to Joy,Mary Had a Little Lamb,Twinkle Twinkle";
		// Opening the selector shows the melodies, the same list GetMelodies brings back.
		Assert.Equal([melodies, "C Major Scale,Single Notes", "Twelve Bar Blues,Blues Riff", "My Tune,Other Tune", melodies], Songs(output));
		// The first button sits at the list's top, y 305, and the next sits 105 lower, at 200.
		Assert.Contains("songs (0, 305) 600x420\n  songButton(Clone) (0, 305) white\n    Text (0, 305) \"Fahret Hin\"\n  songButton(Clone) (0, 200)", output);
	}

	[Fact]
	public void SelectingASongKeepsItAndOnlyMySongsGetDeleteAndEdit()
	{
		MySongs();
		var shows = Play.Run("click openSongSelector", "select Ode to Joy", "show", "click GetMySongs", "select My Tune", "show", "key Escape", "show").Split("scene ");
		// A built-in melody shows its name and no Button, so it has no edit or delete.
		Assert.Contains("tunename (0, 0) tag tunename white\n  Text (0, 0) \"Ode to Joy\"", shows[1]);
		Assert.DoesNotContain("Button (", shows[1]);
		// A song of my own adds the edit and delete buttons.
		Assert.Contains("seditSongButton (0, 0) white\nbtnDelete (", shows[2]);
		Assert.StartsWith("Menu", shows[3]);
		Assert.Contains("\"My Tune\"", shows[3]);
		// Escape returns to the Menu with My Tune kept. Choosing one of my songs sets mysong to 1
		// and clears communitysong, which was seeded as 1.
		Assert.Equal(("My Tune", 1, 0), (PlayerPrefs.GetString("song"), PlayerPrefs.GetInt("mysong"), PlayerPrefs.GetInt("communitysong")));
	}

	[Fact]
	public void DeleteSongRemovesItsFileAndLineAndFallsBackToFahretHin()
	{
		MySongs();
		var output = Play.Run("click openSongSelector", "click GetMySongs", "select My Tune", "click deleteSong", "show");
		// Only the chosen song's file goes, and its line leaves mysongs.txt with no trailing
		// newline.
		Assert.False(File.Exists(F("My_Tune.txt")));
		Assert.True(File.Exists(F("Other_Tune.txt")));
		Assert.Equal("Other Tune", File.ReadAllText(F("mysongs.txt")));
		Assert.Equal(["Other Tune"], Songs(output));
		Assert.Contains("\"Fahret Hin\"", output);
		Assert.DoesNotContain("btnDelete", output);
		// The current song falls back to Fahret Hin with mysong 0, and the delete button is gone.
		Assert.Equal(("Fahret Hin", 0), (PlayerPrefs.GetString("song"), PlayerPrefs.GetInt("mysong")));
	}

	[Fact]
	public void EditSongOpensTheTabEditorWithItsNotes()
	{
		MySongs();
		var output = Play.Run("click openSongSelector", "click GetMySongs", "select My Tune", "click editSong", "show");
		Assert.Contains("scene TabEditor", output);
		// Worked layout: 2x4 is 2 × 50 = 100 wide at x 10, and 4x-4 is 200 wide at 10 + 100 + 10 =
		// 120.
		Assert.Contains("tab4(Clone) (10, -10) white 100x100\n    Text (10, -10) \"2x4\"", output);
		Assert.Contains("tab4(Clone) (120, -10) white 200x100\n    Text (120, -10) \"4x-4\"", output);
		// Loading the song for edit clears editsong and song2edit and keeps My Tune as the current
		// song.
		Assert.Equal((0, "", "My Tune"), (PlayerPrefs.GetInt("editsong"), PlayerPrefs.GetString("song2edit"), PlayerPrefs.GetString("song")));
	}

	[Fact]
	public void PlayingWithASongTurnsFreePlayOff()
	{
		// Both harp modes are checked, each on a folder seeded with freeplay 1.
		foreach (var (method, scene) in new[] { ("openHarpWithSong", "HarpPro"), ("openHarpArcadeWithSong", "HarpArcade") })
		{
			MenuTests.Seed("{\"freeplay\":1}");
			Assert.Contains("scene " + scene, Play.Run("click openSongSelector", "click " + method, "show"));
			Assert.Equal(0, PlayerPrefs.GetInt("freeplay"));
		}
	}

	[Fact]
	public void TabEditorWrapsAt1400AndANoteAfterADeleteTakesItsPlace()
	{
		Play.Fresh();
		// Trace: three 8-length tabs, 400 wide each, sit at x 10, 420 and 830, ending at 1230. A
		// 200-wide tab would end at 1440, past 1400, so 4x4 wraps to x 10 on the row at y -120.
		// The 1x5 at 220 is deleted, and 1x6 takes that x.
		var output = Play.Run("click openSongSelector", "click OpenTabEdtor", "click setLengthButton 8", "click addMeToTab 1", "click addMeToTab 2", "click addMeToTab 3",
			"click setLengthButton 4", "click addMeToTab 4", "click setLengthButton 1", "click addMeToTab 5", "click deleteLastOne", "click addMeToTab 6", "show");
		Assert.Contains("tabsBoard (0, 0) 1500x110", output);
		Assert.Contains("tab3(Clone) (830, -10) white 400x100\n    Text (830, -10) \"8x3\"", output);
		Assert.Contains("tab4(Clone) (10, -120) white 200x100", output);
		Assert.Contains("tab6(Clone) (220, -120) white 50x100\n    Text (220, -120) \"1x6\"", output);
		Assert.DoesNotContain("tab5", output);
		// Only the last chosen length, 1, is grey.
		Assert.Contains("btnLength1 (0, 0) grey\nbtnLength2 (0, 0) white\nbtnLength3 (0, 0) white\nbtnLength4 (0, 0) white\nbtnLength6 (0, 0) white\nbtnLength8 (0, 0) white", output);
	}

	[Fact]
	public void SaveSongWritesTheTabOnceAndAnEmptyNameNothing()
	{
		Play.Fresh();
		File.WriteAllText(F("mysongs.txt"), "Old Song");
		// Screens: after the first save, after a save with an empty name, and after cancel.
		var shows = Play.Run("click openSongSelector", "click OpenTabEdtor", "click addMeToTab 4", "click addMeToTab -4", "click showSaveWindow", "type txtTabName My/Tune 2",
			"click saveSong", "show", "click saveSong", "click save2Community", "wait 0.1", "type txtTabName", "click showSaveWindow", "click saveSong", "show", "click cancelSave", "show").Split("scene ");
		// The file name drops the slash and turns the space into an underscore. mysongs.txt keeps
		// the space and gets the name on a new line after Old Song.
		Assert.Equal("2x4 2x-4", File.ReadAllText(F("MyTune_2.txt")));
		Assert.Equal("Old Song\nMyTune 2", File.ReadAllText(F("mysongs.txt")));
		// Three files in all, so neither the repeated saveSong, save2Community nor the empty-name
		// save wrote another.
		Assert.Equal(3, Directory.GetFiles(Play.Data).Length);
		Assert.DoesNotContain("saveWindow", shows[1]);
		// An empty name leaves the save window up and opens the error window over it; cancelSave
		// closes both.
		Assert.Contains("saveWindow (0, 0) white\nerrorWindow (", shows[2]);
		Assert.DoesNotContain("Window", shows[3]);
	}
}
