/*
 * Drives the harp screen and the tutorial through player command scripts, feeding sine-tone WAV
 * files from Play.Tone as microphone input and checking what each `show` prints. Every test begins
 * with Play.Fresh, so prefs and files come only from its own commands. The output is split on
 * "scene ", which leaves the text before the first `show` at index 0, so s[1] is the first screen.
 * Where notePlaying and circle sit tells which hole a tone was read as, and in silence notePlaying
 * sits at (1755, -620).
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class FreePlayTests
{
	/// <summary>
	/// The tone file is named after its frequency, so a second call with the same frequency
	/// rewrites the same file.
	/// </summary>
	static string Mic(double hz) => "mic " + Play.Tone(hz, 1);

	[Fact]
	public void FreePlayShowsBlowAndDrawNotesOnTheirHolesAndHidesThemInSilence()
	{
		Play.Fresh();
		var s = Play.Run("click openHarp", Mic(523.25), "wait 0.2", "show", Mic(587.33), "wait 0.2", "show", "mic off", "wait 0.2", "show").Split("scene ");
		Assert.Equal(1, PlayerPrefs.GetInt("freeplay", 0));
		Assert.StartsWith("HarpPro", s[1]);
		// 523.25 Hz is read as tag 4 at (755, 250), with the circle at (-203, -135), and 587.33 Hz
		// as tag -4 at the same spot, with the circle at (-201, -272).
		Assert.Contains("(755, 250) tag 4 ", Play.Line(s[1], "notePlaying"));
		Assert.Contains("Text (755, 250) \"4\"", s[1]);
		Assert.Contains("(-203, -135)", Play.Line(s[1], "circle"));
		Assert.Contains("(755, 250) tag -4 ", Play.Line(s[2], "notePlaying"));
		Assert.Contains("(-201, -272)", Play.Line(s[2], "circle"));
		// After mic off and 0.2 s, notePlaying has moved to (1755, -620), and the default key
		// leaves the background without a sprite.
		Assert.Contains("(1755, -620)", Play.Line(s[3], "notePlaying"));
		Assert.DoesNotContain("sprite", Play.Line(s[3], "background"));
	}

	[Fact]
	public void KeyAGivesTheAHarpInFreePlayAndArcadeUntilTheMenuResetsIt()
	{
		Play.Fresh();
		var a = Mic(440);
		// Four screens: free play with key a, Menu after Escape, free play again, and arcade after
		// goToMenu and SetKey a.
		var s = Play.Run("click SetKey a", "click openHarp", a, "wait 0.2", "show", "key Escape", "show", "click openHarp", a, "wait 0.2", "show",
			"click goToMenu", "click SetKey a", "click openHarpArcadeWithSong", a, "wait 0.2", "show").Split("scene ");
		// With key a, 440 Hz lands where the default key puts 523.25 Hz, and the background uses
		// the harmonicaA sprite.
		Assert.Contains("sprite harmonicaA", Play.Line(s[1], "background"));
		Assert.Contains("(755, 250) tag 4 ", Play.Line(s[1], "notePlaying"));
		Assert.Contains("(-203, -135)", Play.Line(s[1], "circle"));
		Assert.StartsWith("Menu", s[2]);
		// After the trip through Menu there is no background sprite, and the same 440 Hz moves the
		// circle to (-340, -411), so key a has been dropped.
		Assert.DoesNotContain("sprite", Play.Line(s[3], "background"));
		Assert.Contains("(-340, -411)", Play.Line(s[3], "circle"));
		Assert.StartsWith("HarpArcade", s[4]);
		Assert.DoesNotContain("sprite", Play.Line(s[4], "background"));
		// In arcade, 440 Hz is still tag 4, at the arcade's own position (-214, -406).
		Assert.Contains("(-214, -406) tag 4 ", Play.Line(s[4], "notePlaying"));
	}

	[Fact]
	public void MicButtonStopsAndRestartsListening()
	{
		Play.Fresh();
		// The first micPressed stops listening, so the tone leaves notePlaying hidden under the
		// micOff sprite. The second press restarts it, and the tone, which lasts 1 s, shows as tag
		// 4.
		var s = Play.Run("click openHarp", "wait 0.1", "click micPressed", Mic(523.25), "wait 0.2", "show", "click micPressed", "wait 0.2", "show").Split("scene ");
		Assert.Contains("sprite micOff", Play.Line(s[1], "micButton"));
		Assert.Contains("(1755, -620)", Play.Line(s[1], "notePlaying"));
		Assert.Contains("sprite micOn", Play.Line(s[2], "micButton"));
		Assert.Contains("(755, 250) tag 4 ", Play.Line(s[2], "notePlaying"));
	}

	[Fact]
	public void RecordingKeepsTheNotesAndTheClipAndStopsItselfAfter30Seconds()
	{
		Play.Fresh();
		// Standard error is captured because the tabs from saveTabs are checked there. It is
		// restored in finally even if the run throws.
		var err = new StringWriter();
		var old = Console.Error;
		Console.SetError(err);
		string s;
		try
		{
			// The bar's size counts down the 30-second limit: 0.99 right after StartRecording,
			// 0.96 one second later, 0.00 once stopped, and 0.96 one second into playback.
			s = Play.Run("click openHarp", "click StartRecording", "show", "wait 1", "show", Mic(523.25), "wait 0.2", Mic(587.33), "wait 0.2", Mic(523.25), "wait 0.2",
				"click StartRecording", "show", "click saveTabs", "click PlayLastRec", "wait 1", "show");
			// A second run records with no clicks until 30.1 s have passed; the bar reaches 0.00
			// with no stop click.
			s += Play.Run("click openHarp", "click StartRecording", "wait 30.1", "show", "click PlayLastRec");
		}
		finally { Console.SetError(old); }
		var v = s.Split("scene ");
		Assert.Contains("size 0.99", Play.Line(v[1], "recordScrollBar"));
		Assert.Contains("size 0.96", Play.Line(v[2], "recordScrollBar"));
		Assert.Contains("size 0.00", Play.Line(v[3], "recordScrollBar"));
		Assert.Contains("size 0.96", Play.Line(v[4], "recordScrollBar"));
		Assert.Contains("size 0.00", Play.Line(v[5], "recordScrollBar"));
		// Both PlayLastRec clicks report a 31-second microphone clip, the first after a stop by
		// hand and the second after the stop at the limit.
		Assert.Equal(2, s.Split("[plays Microphone, 31 s]").Length - 1);
		Assert.Contains("\n4 -4 4\n", err.ToString().Replace("\r", ""));
	}

	[Fact]
	public void MetronomeTicksEachSecondUntilStoppedAndNavigationLeaves()
	{
		Play.Fresh();
		// Worked ticks: tick 1 comes at the start and one more each second, wrapping after 4. At
		// 1.1 s the text is Tick: 2/4; at 4.1 s the fifth tick shows 1/4; after StopMetronom, one
		// more second leaves it at 1/4.
		var s = Play.Run("click openHarp", "click StartMetronom", "wait 1.1", "show", "wait 3", "show", "click StopMetronom", "wait 1", "show", "click goToSongSelector", "show").Split("scene ");
		Assert.Contains("\"Tick: 2/4\"", Play.Line(s[1], "Text"));
		Assert.Contains("\"Tick: 1/4\"", Play.Line(s[2], "Text"));
		Assert.Contains("\"Tick: 1/4\"", Play.Line(s[3], "Text"));
		Assert.StartsWith("SongSelector", s[4]);
	}
}

public class TutorialTests
{
	[Fact]
	public void TutorialWalksEveryPhaseOnNextAndTheRightNotesThenHidesTheWelcome()
	{
		Play.Fresh();
		// A local copy of the tone helper, because FreePlayTests.Mic is private.
		string Mic(double hz) => "mic " + Play.Tone(hz, 1);
		// Ten screens: the Menu with its welcome, one screen per tutorial phase as next clicks and
		// the expected tones advance it, then the Menu again.
		var s = Play.Run("show", "click openTutorial", "show", "click nextTaturialPhase", Mic(440), "wait 0.3", "show", Mic(523.25), "wait 0.3", "show",
			Mic(587.33), "wait 0.3", "show", Mic(698.46), "wait 0.3", "show", Mic(659.26), "wait 0.3", Mic(698.46), "wait 0.3", "show", "mic off", "click nextTaturialPhase", "show",
			"click nextTaturialPhase", "show", "click nextTaturialPhase", "show").Split("scene ");
		Assert.Contains("WelcomeScreen", s[1]);
		var texts = new[] { "glad you are here", "quiet place", "located in -4", "making progress", "making progress", "Each note has", "bending", "can be bent" };
		for (int i = 0; i < 8; i++)
			Assert.Contains(texts[i], Play.Line(s[i + 2], "gameOverDescriptionText"));
		// The four note objects of the phase that takes 659.26 and 698.46 Hz are gone in the next
		// phase, which is reached after mic off.
		foreach (var note in new[] { "note4", "noteMinus4", "note5", "note6" })
		{
			Assert.Contains("\n" + note + " (", s[7]);
			Assert.DoesNotContain("\n" + note + " (", s[8]);
		}
		Assert.Contains("\"Finish\"", Play.Line(s[9], "btnNext"));
		Assert.StartsWith("Menu", s[10]);
		Assert.DoesNotContain("WelcomeScreen", s[10]);
		// Finishing leaves tutorialPhase at 8, and the Menu opened after it has no welcome.
		Assert.Equal(8, PlayerPrefs.GetInt("tutorialPhase", 0));
	}
}
