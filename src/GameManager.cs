using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the player's progress: total spins, the spinner's rpm, the ads flag and one boost per type,
/// saved in PlayerPrefs. The scene holds one; GetInstance returns it.
/// </summary>
public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Seconds a used boost lasts.
	/// </summary>
	public const float BoostDuration = 60f;

	private static GameManager instance;

	private ulong spins;
	private float spinFraction;
	private long rpm;
	private bool showAds = true;
	private Dictionary<BoostType, Boost> boosts = new Dictionary<BoostType, Boost>();

	void Awake()
	{
		instance = this;
		LoadData();
	}

	public static GameManager GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// Level 1 below 100 spins, then one level more at 100 x (level - 1)^2 spins: 100, 400, 900...
	/// </summary>
	public float GetLevel()
	{
		return 1 + Mathf.Floor(Mathf.Sqrt(spins / 100f));
	}

	/// <summary>
	/// How far the spins have gone from this level's threshold to the next one's, 0 to 1.
	/// </summary>
	public float GetLevelProgress()
	{
		float level = GetLevel();
		float from = LevelThreshold(level);
		return (spins - from) / (LevelThreshold(level + 1) - from);
	}

	private static float LevelThreshold(float level)
	{
		return 100f * (level - 1) * (level - 1);
	}

	public ulong GetSpins()
	{
		return spins;
	}

	public long GetRpm()
	{
		return rpm;
	}

	/// <summary>
	/// Grows by a tenth per level, times the multiplier of every boost in use.
	/// </summary>
	public float GetMultiplier()
	{
		float multiplier = 1f + 0.1f * (GetLevel() - 1);
		foreach (Boost boost in boosts.Values)
		{
			multiplier *= boost.GetBoostMultiplier();
		}
		return multiplier;
	}

	/// <summary>
	/// The product of the friction multipliers of every boost in use.
	/// </summary>
	public float GetFrictionMultiplier()
	{
		float multiplier = 1f;
		foreach (Boost boost in boosts.Values)
		{
			multiplier *= boost.GetFrictionMultiplier();
		}
		return multiplier;
	}

	/// <summary>
	/// Called by the spinner with its rpm and the whole turns it made; each turn adds GetMultiplier()
	/// spins, fractions carried over to the next call.
	/// </summary>
	public void OnSpin(long rpm, int turns)
	{
		this.rpm = rpm;
		spinFraction += turns * GetMultiplier();
		ulong whole = (ulong)spinFraction;
		spins += whole;
		spinFraction -= whole;
	}

	public bool GetShowAds()
	{
		return showAds;
	}

	public void SetShowAds(bool showAds)
	{
		this.showAds = showAds;
	}

	public Boost GetBoost(BoostType type)
	{
		Boost boost;
		boosts.TryGetValue(type, out boost);
		return boost;
	}

	public void SaveData()
	{
		PlayerPrefs.SetString("spins", spins.ToString());
		PlayerPrefs.SetInt("showAds", showAds ? 1 : 0);
		foreach (Boost boost in boosts.Values)
		{
			PlayerPrefs.SetString("boost" + boost.Booster, boost.SaveData());
		}
		PlayerPrefs.Save();
	}

	private void LoadData()
	{
		spins = ulong.Parse(PlayerPrefs.GetString("spins", "0"));
		showAds = PlayerPrefs.GetInt("showAds", 1) == 1;
		foreach (BoostType type in Enum.GetValues(typeof(BoostType)))
		{
			if (type == BoostType.NONE)
			{
				continue;
			}
			string saved = PlayerPrefs.GetString("boost" + type);
			boosts[type] = saved.Length > 0 ? new Boost(saved) : new Boost(type, BoostDuration, 0);
		}
	}
}
