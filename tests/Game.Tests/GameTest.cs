using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a fresh launch of the game: the scene cleared and built anew, PlayerPrefs
/// deleted, and the scripts' static state as a new process has it.
/// </summary>
public abstract class GameTest : IDisposable
{
	// The scripts' static fields as the process first had them.
	private static readonly Dictionary<FieldInfo, object> InitialStatics = typeof(UIManager).Assembly.GetTypes()
		.Where(type => !type.IsGenericTypeDefinition)
		.SelectMany(type => type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
		.Where(field => !field.IsLiteral && !field.IsInitOnly)
		.ToDictionary(field => field, field => field.GetValue(null));

	protected GameScene scene;
	protected readonly List<string> log = new List<string>();
	private readonly List<string> exceptions = new List<string>();

	protected GameTest(bool buildScene = true)
	{
		Application.logMessageReceived += OnLog;
		File.Delete("PlayerPrefs.json");
		Launch(buildScene, true);
	}

	/// <summary>
	/// A new launch; a restart also drops what PlayerPrefs holds in memory, so the saved file is read again.
	/// </summary>
	protected void Launch(bool buildScene = true, bool restart = false)
	{
		Engine.Reset();
		foreach (KeyValuePair<FieldInfo, object> field in InitialStatics)
		{
			field.Key.SetValue(null, field.Value);
		}
		if (restart)
		{
			typeof(PlayerPrefs).GetField("prefs", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		}
		if (buildScene)
		{
			scene = GameScene.Build();
			// The scripts start, then the store answers.
			Engine.Step(2);
		}
	}

	/// <summary>
	/// Launches with that many spins and those boosts saved.
	/// </summary>
	protected void LaunchWith(ulong spins, params Boost[] boosts)
	{
		PlayerPrefs.SetString("spins", spins.ToString());
		foreach (Boost boost in boosts)
		{
			PlayerPrefs.SetString("boost" + boost.Booster, boost.SaveData());
		}
		Launch();
	}

	protected bool Logged(string text)
	{
		return log.Exists(line => line.Contains(text));
	}

	private void OnLog(string message, string stackTrace, LogType type)
	{
		log.Add(message);
		if (type == LogType.Exception)
		{
			exceptions.Add(stackTrace);
		}
	}

	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		Assert.Equal("", string.Join("\n", exceptions));
	}
}
