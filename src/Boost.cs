/*
 * Tracks a purchasable timed boost. Activate spends one unit and starts the countdown, and
 * UpdateCountdown runs it down. While it runs, the multiplier getters return the boost's factor
 * instead of 1. SaveData and LoadData round-trip the state as five pipe-separated fields.
 */
using UnityEngine;

[System.Serializable]
public class Boost
{
	public BoostType Booster { get; private set; }

	public float Duration { get; private set; }

	public float Countdown { get; private set; }

	public bool IsStarted { get; private set; }

	public int Quantity { get; private set; }

	private int frame;

	public Boost(BoostType booster, float duration, int quantity)
	{
		Booster = booster;
		Duration = duration;
		Quantity = quantity;
	}

	public Boost(string dataString)
	{
		LoadData(dataString);
	}

	public void Activate()
	{
		// Activating while a boost is already running resets the countdown to the full duration
		// and spends another unit.
		if (Quantity > 0)
		{
			Countdown = Duration;
			IsStarted = true;
			Quantity--;
		}
	}

	public void Buy(int amount)
	{
		Quantity += amount;
	}

	/// <summary>
	/// The frame check makes repeated calls in one frame count once: two callers both passing frame
	/// 120 subtract deltaTime only once.
	/// </summary>
	public void UpdateCountdown(int frame, float deltaTime)
	{
		if (IsStarted && this.frame != frame)
		{
			Countdown -= deltaTime;
			this.frame = frame;
			if (Countdown < 0f)
			{
				Countdown = 0f;
				IsStarted = false;
			}
		}
	}

	public float GetBoostMultiplier()
	{
		if (!IsStarted)
		{
			return 1f;
		}
		switch (Booster)
		{
		case BoostType.BOOST10:
			return 10f;
		case BoostType.BOOST20:
			return 20f;
		case BoostType.BOOST50:
			return 50f;
		default:
			return 1f;
		}
	}

	public float GetFrictionMultiplier()
	{
		if (!IsStarted)
		{
			return 1f;
		}
		switch (Booster)
		{
		case BoostType.FRICTION050:
			return 0.5f;
		case BoostType.FRICTION025:
			return 0.25f;
		case BoostType.FRICTION000:
			return 0f;
		default:
			return 1f;
		}
	}

	public string SaveData()
	{
		return string.Format("{0}|{1}|{2}|{3}|{4}", Booster.ToString(), Duration.ToString(), Countdown.ToString(), IsStarted.ToString(), Quantity.ToString());
	}

	public void LoadData(string data)
	{
		string[] fields = data.Split('|');
		Booster = (BoostType)System.Enum.Parse(Booster.GetType(), fields[0]);
		Duration = float.Parse(fields[1]);
		Countdown = float.Parse(fields[2]);
		IsStarted = bool.Parse(fields[3]);
		Quantity = int.Parse(fields[4]);
		// A started boost saved with zero time left loads as stopped.
		if (IsStarted && Countdown == 0f)
		{
			IsStarted = false;
		}
	}
}
