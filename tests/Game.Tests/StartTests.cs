/*
 * Runs Program.Main with scripted commands swapped in for the console input and captures
 * everything it prints. The test checks the echoed commands, screen names, slider values, the
 * message for an unknown slider, the level bar, the music state and the final quit line. A second
 * launch then checks that the Body's material saved in the first run shows up again on the
 * sliders.
 */
using System;
using System.IO;
using Xunit;

/// <summary>
/// The start as a player runs it: commands on standard input, the screen printed after each.
/// </summary>
public class StartTests : GameTest
{
	public StartTests() : base(false)
	{
	}

	private static string Run(string commands)
	{
		// The real console streams are kept so the finally block can restore them even if Main
		// throws; otherwise later tests would read from and print to the swapped streams.
		TextReader input = Console.In;
		TextWriter output = Console.Out;
		StringWriter printed = new StringWriter();
		Console.SetIn(new StringReader(commands));
		Console.SetOut(printed);
		try
		{
			Program.Main();
		}
		finally
		{
			Console.SetIn(input);
			Console.SetOut(output);
		}
		// Line endings are turned into "\n" so the expected strings match whatever newline the
		// platform writes.
		return printed.ToString().Replace("\r\n", "\n");
	}

	[Fact]
	public void ThePrintoutShowsTheScreenSlidersLevelBarAndMusicAndAWrongNameGoesOn()
	{
		string printed = Run("click Customize\nclick Steel\nset Red 0.25\nset red 0.5\nclick Target\nclick Done\nclick Mute\nescape\n");

		Assert.Contains("> click Customize\n  screen: Customize\n", printed);
		Assert.Contains("  Metallic: 0.50\n  Smoothness: 0.60\n  Red: 0.25\n  Green: 0.60\n  Blue: 0.65\n", printed);
		// "set Red" changes the slider but "set red" is answered with "no scrollbar red", so
		// slider names match only with the case shown on screen.
		Assert.Contains("> set red 0.5\nno scrollbar red\n", printed);
		Assert.Contains("> click Done\n  screen: Main\n", printed);
		// Searching only the text after "> click Done" shows that no slider lines are printed once
		// the Main screen is back.
		Assert.DoesNotContain("Metallic", printed.Substring(printed.IndexOf("> click Done")));
		Assert.Contains("  level progress: 0.00\n", printed);
		Assert.Contains("  music: paused\n", printed.Substring(printed.IndexOf("> click Mute")));
		Assert.EndsWith("the game quit\n", printed);

		// A second run finds the Body's saved material on the sliders.
		Launch(false, true);
		printed = Run("click Customize\n");
		Assert.Contains("  Target: B O D Y\n", printed);
		Assert.Contains("  Metallic: 0.50\n  Smoothness: 0.60\n  Red: 0.25\n", printed);
	}
}
