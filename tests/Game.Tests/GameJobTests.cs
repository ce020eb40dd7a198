/*
 * Plays the game the way a player does. Each test clicks named buttons and taps through the scene,
 * advances the shared engine frame by frame with Engine.Step or by seconds with Engine.Run, and
 * then checks UI texts, animator flags, log lines and PlayerPrefs. Every test starts from
 * GameTest's fresh launch. LaunchWith seeds saved spins and boosts before the scene is built, and
 * Store.pays switches the store to paying. The store answers on a later frame, so each purchase is
 * followed by steps before its result is asserted.
 */
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The game's jobs, played through the scene as a player plays them.
/// </summary>
public class GameJobTests : GameTest
{
	private GameManager Game => scene.gameManager;

	/// <summary>
	/// Taps once; true when the tap reached the spinner (the tap animation played).
	/// </summary>
	private bool TapReaches()
	{
		Animator swipe = scene.ui.swipeTextPanel.GetComponent<Animator>();
		// Clearing the trigger first means a flag left over from an earlier tap cannot be counted
		// as this tap's.
		swipe.ResetTrigger("OnTap");
		scene.Tap();
		return swipe.GetBool("OnTap");
	}

	[Fact]
	public void TapsSpinTheSpinnerOnlyWhilePlayingOnTheMainScreen()
	{
		Assert.False(TapReaches());
		scene.Click("Play");
		scene.Click("Customize");
		Assert.False(TapReaches());
		scene.Click("Done");
		scene.Click("Shop");
		Assert.False(TapReaches());
		scene.Click("ShopDone");
		// Every earlier tap missed the spinner, so after a second of running its rpm is still
		// zero.
		Engine.Run(1f);
		Assert.Equal(0, Game.GetRpm());

		// Two taps and two seconds of spinning push the rpm past 100; ten more seconds let it slow
		// back to zero.
		Assert.True(TapReaches());
		scene.Tap();
		Engine.Run(2f);
		Assert.True(Game.GetRpm() > 100);
		Assert.True(Game.GetSpins() > 0);
		Assert.NotEqual("R P M : 0", scene.ui.rpmText.text);
		Assert.NotEqual("0", scene.ui.spinsText.text);
		Engine.Run(10f);
		Assert.Equal("R P M : 0", scene.ui.rpmText.text);
	}

	[Fact]
	public void LevelUpBlowsACopyApartAndUnlocksMaterials()
	{
		// At 99 saved spins the level is at 0.99 progress, so the first tap's spins complete it.
		LaunchWith(99);
		scene.Click("Play");
		scene.Tap();
		// Steps until the spinner hides, at most 120 frames, and then one more frame so the parts'
		// state and velocities are settled before they are read.
		for (int frame = 0; frame < 120 && scene.spinner.activeSelf; frame++)
		{
			Engine.Step();
		}
		Engine.Step();

		Assert.False(scene.spinner.activeSelf);
		// The blown-apart copy is a root object named Spinner(Clone) with four Disassemble parts,
		// each flung at more than 5 units per second.
		Disassemble[] parts = GameObject.Find("/Spinner(Clone)").GetComponentsInChildren<Disassemble>();
		Assert.Equal(4, parts.Length);
		foreach (Disassemble part in parts)
		{
			Assert.Equal(DisassembleState.Disassembled, part.GetDisassembleState());
			Assert.True(part.GetComponent<Rigidbody>().velocity.magnitude > 5f);
		}
		Assert.Equal("L E V E L : 1", scene.ui.levelText.text);
		// While the level-up plays, taps do not reach the spinner.
		Assert.False(TapReaches());

		// Four seconds are enough for the copy's display to end and the spinner to return at level
		// 2. That unlocks Gold but not Neon and announces it with Gold's own icon sprite.
		Engine.Run(4f);
		Assert.True(scene.spinner.activeSelf);
		Assert.Equal("L E V E L : 2", scene.ui.levelText.text);
		UIMaterialButton gold = scene.ui.customizeTexPanel.transform.Find("Gold").GetComponent<UIMaterialButton>();
		UIMaterialButton neon = scene.ui.customizeTexPanel.transform.Find("Neon").GetComponent<UIMaterialButton>();
		Assert.False(gold.IsLocked());
		Assert.True(neon.IsLocked());
		Assert.True(scene.ui.unlockedPanel.GetComponent<Animator>().GetBool("OnUnlock"));
		Assert.Equal("G O L D  S P I N N E R", scene.ui.unlockedPanel.transform.Find("Text").GetComponent<Text>().text);
		Assert.Same(gold.texIcon.sprite, scene.ui.unlockedPanel.transform.Find("Texture").GetComponent<Image>().sprite);
		Assert.False(Logged("interstitial"));
		Assert.True(TapReaches());

		// Level 4 unlocks nothing: with ads on, an interstitial instead.
		LaunchWith(899);
		// Six seconds cover the whole level-up. The interstitial log line shows that the ad ran in
		// place of an unlock panel.
		scene.Click("Play");
		scene.Tap();
		Engine.Run(6f);
		Assert.Equal("L E V E L : 4", scene.ui.levelText.text);
		Assert.True(Logged("interstitial"));
		Assert.False(scene.ui.unlockedPanel.GetComponent<Animator>().GetBool("OnUnlock"));
	}

	[Fact]
	public void CustomisingAppliesMaterialsAndSlidersAndDoneSavesThem()
	{
		scene.Click("Customize");
		Assert.Equal("B O D Y", scene.ui.currentTargetText.text);
		// The target cycles through three parts (body, cap and the third target) and returns to
		// body after three clicks.
		scene.Click("Target");
		Assert.Equal("C A P", scene.ui.currentTargetText.text);
		scene.Click("Target");
		scene.Click("Target");
		Assert.Equal("B O D Y", scene.ui.currentTargetText.text);

		Renderer body = scene.ui.targets[0].GetComponent<Renderer>();
		Renderer cap = scene.ui.targets[1].GetComponent<Renderer>();
		Renderer weights = scene.ui.targets[2].GetComponent<Renderer>();
		// Steel sets the body's material and resets the metallic slider to 0.5.
		scene.Click("Steel");
		Assert.Equal("Steel", body.material.name);
		Assert.Equal(0.5f, scene.scrollbars["Metallic"].value);
		// Only red moves, so the body keeps its green of 0.6 and blue of 0.65, giving a color of
		// (0.25, 0.6, 0.65).
		scene.scrollbars["Red"].value = 0.25f;
		scene.scrollbars["Metallic"].value = 0.75f;
		Assert.Equal(new Color(0.25f, 0.6f, 0.65f), body.material.color);
		Assert.Equal(0.75f, body.material.GetFloat("_Metallic"));
		// Gold is still locked at zero spins, so clicking it only plays the locked cue and leaves
		// Steel in place.
		scene.Click("Gold");
		Assert.True(Logged("UI plays Locked"));
		Assert.Equal("Steel", body.material.name);

		// Selecting a part syncs the sliders to it; their echo writes nothing back.
		scene.Click("Target");
		Assert.Equal(new Color(0.2f, 0.4f, 0.9f), cap.material.color);
		Assert.Equal(0.1f, cap.material.GetFloat("_Metallic"));
		// The red slider now reads the cap's 0.2, not the body's 0.25.
		Assert.Equal(0.2f, scene.scrollbars["Red"].value);
		scene.Click("Target");
		scene.Click("Carbon");
		Assert.Equal("Carbon", weights.material.name);
		// Carbon on the weights scales the texture to (1, 4), while Steel on the body scales it to
		// (0.5, 4).
		Assert.Equal(new Vector2(1f, 4f), weights.material.mainTextureScale);
		scene.Click("Done");

		// A plain Launch keeps PlayerPrefs in memory, so this checks that Done stored every part's
		// choices. The renderers have to be looked up again because the scene is rebuilt.
		Launch();
		body = scene.ui.targets[0].GetComponent<Renderer>();
		weights = scene.ui.targets[2].GetComponent<Renderer>();
		Assert.Equal("Steel", body.material.name);
		Assert.Equal(new Color(0.25f, 0.6f, 0.65f), body.material.color);
		Assert.Equal(0.75f, body.material.GetFloat("_Metallic"));
		Assert.Equal(new Vector2(0.5f, 4f), body.material.mainTextureScale);
		Assert.Equal("Carbon", weights.material.name);
		Assert.Equal(0.3f, weights.material.GetFloat("_Metallic"));
	}

	[Fact]
	public void TheShopShowsPricesDeclinesAndSellsWhenTheStorePays()
	{
		// Every boost's buy button shows five units at the store's placeholder price.
		Text buyText = scene.shopBoosts[BoostType.BOOST10].buyText;
		foreach (UIBoost boost in scene.shopBoosts.Values)
		{
			Assert.Equal("5  F O R  $0.99", boost.buyText.text);
		}
		scene.Click("Shop");
		scene.Click("BuyBOOST10");
		Assert.Equal("B U Y I N G . . .", buyText.text);
		// Two frames let the declining answer arrive. It opens the error dialog, restores the
		// button text and adds no stock.
		Engine.Step(2);
		Assert.Equal("E R R O R", scene.ui.dialogTitle.text);
		Assert.Equal("PAYMENT DECLINED", scene.ui.dialogText.text);
		Assert.True(scene.ui.dialogPanel.GetComponent<Animator>().GetBool("OnDialogShow"));
		Assert.Equal("5  F O R  $0.99", buyText.text);
		Assert.Equal(0, Game.GetBoost(BoostType.BOOST10).Quantity);

		// With a paying store, the same click adds five units and also turns the ads off.
		Store.pays = true;
		scene.Click("BuyBOOST10");
		Engine.Step(2);
		Assert.Equal(5, Game.GetBoost(BoostType.BOOST10).Quantity);
		Assert.Equal("X 5", scene.shopBoosts[BoostType.BOOST10].quantityText.text);
		Assert.Equal("5  F O R  $0.99", buyText.text);
		Assert.False(Game.GetShowAds());
		Assert.True(scene.ui.adAdapter == null);
	}

	[Fact]
	public void UsedBoostsCountDownShowInTheHudAndMultiplyOrRemoveFriction()
	{
		// The 3.00 X multiplier comes from 40000 spins alone. Both saved boosts are in stock with
		// one unit each and have not been started.
		LaunchWith(40000, new Boost(BoostType.BOOST10, 60f, 1), new Boost(BoostType.FRICTION000, 60f, 1));
		UIBoost hud = scene.hudBoosts[BoostType.BOOST10];
		Assert.False(hud.gameObject.activeSelf);
		Assert.Equal("B O O S T : 3.00 X", scene.ui.multiplierText.text);
		scene.Click("Play");
		scene.Click("UseFRICTION000");
		scene.Tap();
		Engine.Run(1f);
		// With friction removed, one tap holds the spinner at 100 rpm instead of letting it slow
		// down.
		Assert.Equal(100, Game.GetRpm());

		scene.Click("UseBOOST10");
		Engine.Step(2);
		Assert.True(hud.gameObject.activeSelf);
		Assert.Equal("00:59", hud.countdownText.text);
		// The ×10 boost on top of the spins' ×3 gives 30.00 X. The one unit is now used, so a
		// second click does nothing.
		Assert.Equal("B O O S T : 30.00 X", scene.ui.multiplierText.text);
		Assert.False(scene.Click("UseBOOST10"));
		ulong spins = Game.GetSpins();
		Engine.Run(2f);
		// While the boost runs, spins are gained in whole multiples of 30.
		Assert.Equal(0ul, (Game.GetSpins() - spins) % 30);
		Assert.True(Game.GetSpins() > spins);
		Engine.Run(10f);
		// 60 s less the twelve seconds and two frames since use leaves just under 48 s, shown as
		// 00:47.
		Assert.Equal("00:47", hud.countdownText.text);

		// 52 more seconds pass both boosts' 60 s. Their HUD entries hide, the multiplier drops
		// back, and friction stops the spinner.
		Engine.Run(52f);
		Assert.False(hud.gameObject.activeSelf);
		Assert.False(scene.hudBoosts[BoostType.FRICTION000].gameObject.activeSelf);
		Assert.Equal("B O O S T : 3.00 X", scene.ui.multiplierText.text);
		Assert.Equal(0, Game.GetRpm());
	}

	[Fact]
	public void TheAdBannerFollowsTheAdsFlag()
	{
		Engine.Step();
		Assert.True(scene.adBanner.GetBool("AdShowing"));
		Store.pays = true;
		scene.Click("BuyBOOST20");
		// Three frames cover the purchase round trip and the banner hiding once ads are off.
		Engine.Step(3);
		Assert.False(scene.adBanner.GetBool("AdShowing"));
	}

	[Fact]
	public void EscapePressesTheScreensBackButtonOrSavesAndQuits()
	{
		scene.Click("Customize");
		// The key is set and then one frame is stepped, so the scripts read it within that frame.
		Input.SetKeyUp(KeyCode.Escape);
		Engine.Step();
		Assert.True(scene.screens.GetCurrentAnimatorStateInfo(0).IsName("Main"));
		// Backing out of Customize stores the customisation, seen here under the body part's key.
		Assert.True(PlayerPrefs.HasKey("B O D Y"));
		scene.Click("Shop");
		Input.SetKeyUp(KeyCode.Escape);
		Engine.Step();
		Assert.True(scene.screens.GetCurrentAnimatorStateInfo(0).IsName("Main"));
		// Backing out of the shop neither quits nor saves the spins; only Escape on the main
		// screen does both.
		Assert.False(Application.quitRequested);
		Assert.False(PlayerPrefs.HasKey("spins"));

		Input.SetKeyUp(KeyCode.Escape);
		Engine.Step();
		Assert.True(Application.quitRequested);
		Assert.True(PlayerPrefs.HasKey("spins"));
	}

	[Fact]
	public void PauseSavesProgressThatARestartStartsFrom()
	{
		Store.pays = true;
		scene.Click("Play");
		// One BOOST50 is bought, two frames are stepped for the store's answer, and one unit is
		// used before the pause saves.
		scene.Click("BuyBOOST50");
		Engine.Step(2);
		scene.Click("UseBOOST50");
		scene.Tap();
		Engine.Run(1f);
		Engine.Broadcast("OnApplicationPause", true);
		ulong spins = Game.GetSpins();
		Assert.True(spins > 0);

		// A restart drops the in-memory prefs, so everything below is read back from the saved
		// file: the spins, 4 of the 5 units, the running boost and ads off.
		Launch(restart: true);
		Assert.Equal(spins, Game.GetSpins());
		Boost boost = Game.GetBoost(BoostType.BOOST50);
		Assert.Equal(4, boost.Quantity);
		Assert.True(boost.IsStarted);
		Assert.False(Game.GetShowAds());
		Assert.True(scene.ui.adAdapter == null);
	}

	[Fact]
	public void ScreenshotAndMusicButtons()
	{
		// The file is removed first, so its presence afterwards shows the click wrote it.
		File.Delete("Screenshot.png");
		scene.Click("Screenshot");
		Assert.True(File.Exists("Screenshot.png"));
		Assert.True(scene.music.isPlaying);
		scene.Click("Mute");
		Assert.False(scene.music.isPlaying);
		scene.Click("Music");
		Assert.True(scene.music.isPlaying);
	}

	[Fact]
	public void TrackersCountQuickTapsAndStartAgainAfterAPause()
	{
		scene.Tap();
		scene.Tap();
		scene.Tap();
		Assert.Equal(3, TouchTracker.GetTapCount());
		// After a one-second pause, the next tap starts the count again at one.
		Engine.Run(1f);
		scene.Tap();
		Assert.Equal(1, TouchTracker.GetTapCount());
		// A press held past half a second is no tap.
		Input.SetTouch(TouchPhase.Began, Vector2.zero);
		Engine.Step();
		for (int frame = 0; frame < 40; frame++)
		{
			Input.SetTouch(TouchPhase.Stationary, Vector2.zero);
			Engine.Step();
		}
		Input.SetTouch(TouchPhase.Ended, Vector2.zero);
		Engine.Step();
		Assert.Equal(0, TouchTracker.GetTapCount());

		// Stylus taps arrive as queued mouse events: each down and up pair on its own frames
		// counts as one tap.
		for (int i = 0; i < 2; i++)
		{
			Engine.QueueEvent(new Event { type = EventType.MouseDown });
			Engine.Step();
			Engine.QueueEvent(new Event { type = EventType.MouseUp });
			Engine.Step();
		}
		Assert.Equal(2, StylusTracker.GetTapCount());
		Engine.Run(1f);
		// After a pause, a pair queued in the same frame restarts the count at one.
		Engine.QueueEvent(new Event { type = EventType.MouseDown });
		Engine.QueueEvent(new Event { type = EventType.MouseUp });
		Engine.Step();
		Assert.Equal(1, StylusTracker.GetTapCount());
	}
}
