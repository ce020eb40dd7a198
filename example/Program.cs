/*
 * Runs the game from text commands. Before any command it runs two frames and prints the screen.
 * After that, each non-blank line is echoed and acted on, one more frame is stepped and the screen
 * is printed again. This repeats until the game asks to quit or standard input ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the engine's part: builds the scene, steps its frames and hands the player's commands to
/// the scripts, one a line on standard input, printing what the screen shows after each.
/// </summary>
public static class Program
{
	public static void Main()
	{
		GameScene scene = GameScene.Build();
		// The scripts start, then the store answers.
		Engine.Step(2);
		Print(scene);
		string line;
		while (!Application.quitRequested && (line = Console.ReadLine()) != null)
		{
			// Blank lines are skipped without an echo or a frame step.
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				continue;
			}
			Console.WriteLine("> " + line.Trim());
			switch (words[0])
			{
			case "tap":
				scene.Tap();
				break;
			case "wait":
				// Seconds become whole 1/60 s frames, rounded, so wait 0.5 runs 30 frames; the
				// step after the switch adds one more.
				Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "click":
				if (!scene.Click(words[1]))
				{
					Console.WriteLine("no button " + words[1] + " shows");
				}
				break;
			case "set":
				Scrollbar scrollbar;
				if (!scene.scrollbars.TryGetValue(words[1], out scrollbar))
				{
					Console.WriteLine("no scrollbar " + words[1]);
					break;
				}
				scrollbar.value = float.Parse(words[2], CultureInfo.InvariantCulture);
				break;
			case "escape":
				// The key counts as released only during the next frame, the one stepped below.
				Input.SetKeyUp(KeyCode.Escape);
				break;
			case "pause":
				// The pause message always carries true; no command sends false.
				Engine.Broadcast("OnApplicationPause", true);
				break;
			default:
				Console.WriteLine("commands: tap, wait S, click NAME, set NAME VALUE, escape, pause");
				break;
			}
			// Every command, unknown ones included, is followed by one frame, so its effects show
			// in the print.
			Engine.Step();
			Print(scene);
		}
		if (Application.quitRequested)
		{
			Console.WriteLine("the game quit");
		}
	}

	private static void Print(GameScene scene)
	{
		// Gives the first of the three names that the current state matches; any other state
		// prints as an empty name.
		string screen = Array.Find(new[] { "Main", "Customize", "Shop" }, scene.screens.GetCurrentAnimatorStateInfo(0).IsName);
		Console.WriteLine("  screen: " + screen);
		foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
		{
			// Texts inside the dialog and unlocked panels are left out here; they appear below
			// only while their triggers are set.
			if (text.text.Length > 0 && !text.transform.IsChildOf(scene.ui.dialogPanel.transform) && !text.transform.IsChildOf(scene.ui.unlockedPanel.transform))
			{
				Console.WriteLine("  " + text.name + ": " + text.text);
			}
		}
		Console.WriteLine("  level progress: " + scene.ui.levelProgress.value.ToString("0.00", CultureInfo.InvariantCulture));
		if (screen == "Customize")
		{
			foreach (KeyValuePair<string, Scrollbar> bar in scene.scrollbars)
			{
				Console.WriteLine("  " + bar.Key + ": " + bar.Value.value.ToString("0.00", CultureInfo.InvariantCulture));
			}
		}
		Console.WriteLine("  music: " + (scene.music.isPlaying ? "playing" : "paused"));
		// A trigger plays the panel's show animation once.
		Animator dialog = scene.ui.dialogPanel.GetComponent<Animator>();
		if (dialog.GetBool("OnDialogShow"))
		{
			// Clearing the trigger after printing means each show of the dialog is printed only
			// once.
			dialog.ResetTrigger("OnDialogShow");
			Console.WriteLine("  [dialog] " + scene.ui.dialogTitle.text + ": " + scene.ui.dialogText.text);
		}
		Animator unlocked = scene.ui.unlockedPanel.GetComponent<Animator>();
		if (unlocked.GetBool("OnUnlock"))
		{
			unlocked.ResetTrigger("OnUnlock");
			Console.WriteLine("  [unlocked] " + scene.ui.unlockedPanel.transform.Find("Text").GetComponent<Text>().text);
		}
		Console.WriteLine("  ad banner: " + (scene.adBanner.GetBool("AdShowing") ? "up" : "down"));
	}
}
