/*
 * Checks the rules that the job tests rest on, calling game objects directly instead of through
 * clicks. It covers a Boost's stock, countdown and save string, the level and multiplier that
 * follow from saved spins, the dialog text for each purchase failure, product ids, and how
 * PrepRigidbody builds its body.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public class RuleTests : GameTest
{
	[Fact]
	public void ABoostActivatesFromStockCountsDownOncePerFrameAndSavesItsState()
	{
		// A boost with one unit of stock multiplies nothing until it is activated.
		Boost boost = new Boost(BoostType.BOOST20, 10f, 1);
		Assert.Equal(1f, boost.GetBoostMultiplier());
		boost.Activate();
		Assert.True(boost.IsStarted);
		Assert.Equal(0, boost.Quantity);
		Assert.Equal(20f, boost.GetBoostMultiplier());
		Assert.Equal(1f, boost.GetFrictionMultiplier());
		// Both calls carry frame 1, so only the first subtracts 4: 10 − 4 = 6.
		boost.UpdateCountdown(1, 4f);
		boost.UpdateCountdown(1, 4f);
		Assert.Equal(6f, boost.Countdown);
		// With no stock left, activating again does not restart the running countdown.
		boost.Activate();
		Assert.Equal(6f, boost.Countdown);

		Boost loaded = new Boost(boost.SaveData());
		Assert.Equal(BoostType.BOOST20, loaded.Booster);
		Assert.Equal(10f, loaded.Duration);
		Assert.Equal(6f, loaded.Countdown);
		Assert.True(loaded.IsStarted);

		// On frame 2, subtracting 7 from the remaining 6 stops at zero and ends the boost.
		boost.UpdateCountdown(2, 7f);
		Assert.Equal(0f, boost.Countdown);
		Assert.False(boost.IsStarted);
		Assert.False(new Boost("BOOST20|10|0|True|3").IsStarted);

		Boost friction = new Boost(BoostType.FRICTION025, 10f, 1);
		friction.Activate();
		Assert.Equal(0.25f, friction.GetFrictionMultiplier());
		Assert.Equal(1f, friction.GetBoostMultiplier());
	}

	[Theory]
	[InlineData(99ul, 1f, 0.99f, "1.00")]
	[InlineData(250ul, 2f, 0.5f, "1.10")]
	public void TheLevelAndItsBoostFollowTheSpins(ulong spins, float level, float progress, string multiplier)
	{
		LaunchWith(spins);
		Assert.Equal(level, scene.gameManager.GetLevel());
		Assert.Equal(progress, scene.gameManager.GetLevelProgress(), 4);
		Assert.Equal("B O O S T : " + multiplier + " X", scene.ui.multiplierText.text);
		Assert.Equal(progress, scene.ui.levelProgress.value, 4);
	}

	[Theory]
	[InlineData(PurchaseFailureReason.DuplicateTransaction, "DUPLICATE TRANSACTION")]
	[InlineData(PurchaseFailureReason.ExistingPurchasePending, "PURCHASE PENDING")]
	[InlineData(PurchaseFailureReason.PaymentDeclined, "PAYMENT DECLINED")]
	[InlineData(PurchaseFailureReason.ProductUnavailable, "PRODUCT CURRENTLY UNAVAILABLE")]
	[InlineData(PurchaseFailureReason.PurchasingUnavailable, "PURCHASING SYSTEM UNAVAILABLE")]
	[InlineData(PurchaseFailureReason.SignatureInvalid, "INVALID SIGNATURE")]
	[InlineData(PurchaseFailureReason.UserCancelled, "CANCELLED BY USER")]
	[InlineData(PurchaseFailureReason.Unknown, "UNKNOWN ERROR")]
	public void EachPurchaseFailureReachesTheListenersAsItsMessage(PurchaseFailureReason reason, string message)
	{
		Product product = new Product { definition = new ProductDefinition { id = ProductId.BOOST10, storeSpecificId = ProductId.BOOST10 } };
		// Calls the listener directly, without any store, to reach each reason's message.
		scene.purchaseManager.OnPurchaseFailed(product, reason);
		Assert.Equal(message, scene.ui.dialogText.text);
	}

	[Fact]
	public void PurchasesFailBeforeTheStoreAnswersAndForUnknownProducts()
	{
		Launch(false);
		// Building by hand skips Launch's two steps. After one frame the store has not answered
		// yet, and after the next an unknown id finds no product.
		scene = GameScene.Build();
		Engine.Step();
		scene.purchaseManager.Purchase(ProductId.BOOST10);
		Assert.Equal("PURCHASING SYSTEM UNAVAILABLE", scene.ui.dialogText.text);
		Engine.Step();
		scene.purchaseManager.Purchase("com.example.unknown");
		Assert.Equal("PRODUCT CURRENTLY UNAVAILABLE", scene.ui.dialogText.text);
	}

	[Fact]
	public void ProductIdsFollowTheBoostNames()
	{
		Assert.Equal(ProductId.FRICTION025, ProductId.GetProductId("FRICTION025"));
		Assert.EndsWith(".boost50", ProductId.GetProductId(BoostType.BOOST50.ToString()));
		// An unknown boost name throws rather than returning a missing id.
		Assert.Throws<NullReferenceException>(() => ProductId.GetProductId("NONE"));
	}

	[Fact]
	public void PrepRigidbodyAppliesItsSettingsOnlyToTheBodyItCreates()
	{
		PrepRigidbody prep = new GameObject("Part").AddComponent<PrepRigidbody>();
		prep.mass = 3f;
		// The index-based freeze flags map to Y position and X and Z rotation, and the body gets
		// gravity off.
		prep.freezePosition[1] = true;
		prep.freezeRotation[0] = true;
		prep.freezeRotation[2] = true;
		Rigidbody body = prep.CreateRigidbody();
		Assert.Equal(3f, body.mass);
		Assert.False(body.useGravity);
		Assert.Equal(RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ, body.constraints);

		// A second call returns the existing body and does not apply the new mass.
		prep.mass = 5f;
		Assert.Same(body, prep.CreateRigidbody());
		Assert.Equal(3f, body.mass);
	}
}
