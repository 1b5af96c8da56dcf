using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine state is static: tests run one at a time, each on a fresh world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Boots the player's scenes on a fresh world and a fresh persistent-data folder.</summary>
public static class World
{
	public static string NewDataFolder()
	{
		return Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	}

	public static string Boot(int frames = 10, string data = null)
	{
		data = data ?? NewDataFolder();
		Scenes.Boot(data);
		Engine.Frames(frames);
		return data;
	}

	public static State Top(State s)
	{
		while (s.GetSubState() != null) s = s.GetSubState();
		return s;
	}
}
