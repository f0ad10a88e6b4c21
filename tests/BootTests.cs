/*
 * A first start on a fresh data folder shows one ad, opens Menu with the last song and sets
 * showads to 0.
 */
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootShowsTheAdOnceAndOpensTheMenuWithTheLastSong()
	{
		Play.Fresh();
		var output = Play.Run("show");
		Assert.Equal(1, System.Text.RegularExpressions.Regex.Matches(output, @"\[ad shown\]").Count);
		Assert.Contains("scene Menu", output);
		Assert.Contains("\"Fahret Hin\"", output);
		Assert.Equal(0, PlayerPrefs.GetInt("showads", 1));
	}
}
