/*
 * Tests for the debug menu. Each test boots a World, drives the game with Program's touch, press
 * and click helpers, and steps the Engine frame by frame. They check that opening the menu pauses
 * time and that its Invincible toggle writes game.Instance.invincible. They also check that an
 * entry can be pressed only once its panel is open, that Finish_Level and DeathWave act on a
 * running level, and that RenderTargetSave writes a PNG into the data folder World.Boot returns.
 * Every press is followed by a frame, so the controls it reveals are active before the next press.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DebugTests
{
	// The corner touch shows the debug UI; its toggle button opens the menu, then the "Game" panel.
	static void OpenGamePanel()
	{
		Program.Touch(1270, 10, 1);
		// Without this frame the toggle button is not yet active, and Program.Press refuses
		// inactive controls, as the second test shows.
		Engine.Frame();
		Assert.Equal("clicked ToggleButton", Program.Press("ToggleButton"));
		Engine.Frame();
		Assert.Equal("clicked Open_Game", Program.Press("Open_Game"));
		Engine.Frame();
	}

	static void PlayFirstLevel(int frames)
	{
		World.Boot(30);
		Assert.Equal("clicked PlayButton", Program.Press("PlayButton"));
		// Thirty frames let the map menu open; then its Play handler is invoked by name on MapMenu
		// rather than through a button.
		Engine.Frames(30);
		Assert.True(Program.Click("MapMenu", "OnPlayClicked"));
		// Callers pick how long the level runs: 40 frames is enough to finish it, while the
		// DeathWave test waits 150 so that enemies are present.
		Engine.Frames(frames);
	}

	[Fact]
	public void CornerTouchOpensTheMenuWhichPausesAndWhoseToggleWritesItsProperty()
	{
		World.Boot(30);
		OpenGamePanel();
		Assert.True(game.Instance.ui_objects.debugui.activeSelf);
		// Opening the menu stops time by setting timeScale to 0, and closing it brings timeScale
		// back to 1.
		Assert.Equal(0f, Time.timeScale);
		// The toggle for a property is found by its variable's "Panel/Name" path rather than by
		// its object name.
		debugtoggle node = Array.Find(UnityEngine.Object.FindObjectsOfType<debugtoggle>(), t => t.variable.path == "Game/Invincible");
		node.toggle.GetComponent<Toggle>().isOn = true;
		Assert.True(game.Instance.invincible);
		node.toggle.GetComponent<Toggle>().isOn = false;
		Assert.False(game.Instance.invincible);

		Assert.Equal("clicked CloseButton", Program.Press("CloseButton"));
		Engine.Frame();
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(0, Engine.exceptionCount);
	}

	// Shown as the corner touch shows it, without the live-update panel: an entry's panel stays hidden
	// until it is opened.
	[Fact]
	public void AnEntrysPanelShowsOnlyWhenOpened()
	{
		World.Boot(30);
		game.Instance.ui_objects.debugui.SetActive(true);
		Engine.Frame();
		Assert.Equal("clicked ToggleButton", Program.Press("ToggleButton"));
		Engine.Frame();
		Assert.Equal("refused: Game/Invincible is inactive", Program.Press("Game/Invincible"));
		Assert.Equal("clicked Open_Game", Program.Press("Open_Game"));
		Engine.Frame();
		Assert.Equal("clicked Game/Invincible", Program.Press("Game/Invincible"));
		Assert.True(game.Instance.invincible);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void FinishLevelEndsTheRunningLevel()
	{
		PlayFirstLevel(40);
		OpenGamePanel();
		Assert.Equal("clicked Game/Finish_Level", Program.Press("Game/Finish_Level"));
		// The menu has paused time, so its OnToggle handler is invoked before the frames in which
		// the level is expected to reach LevelCompleteMenu.
		Assert.True(Program.Click("DebugUI", "OnToggle"));
		Engine.Frames(70);
		Assert.Equal("LevelCompleteMenu", World.Top(StateMachine.TopState).name);
	}

	[Fact]
	public void DeathWaveClearsTheEnemies()
	{
		PlayFirstLevel(150);
		// Enemies must exist beforehand, or the empty check after DeathWave would prove nothing.
		Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<enemy>());
		OpenGamePanel();
		Assert.Equal("clicked Game/DeathWave", Program.Press("Game/DeathWave"));
		Engine.Frames(60);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<enemy>());
	}

	[Fact]
	public void SavePNGWritesTheRenderTextureIntoTheDataFolder()
	{
		string data = World.Boot(1);
		var texture = new Texture2D(2, 2, TextureFormat.RGB24, false);
		texture.SetPixels(new[] { Color.red, Color.green, Color.blue, Color.white });
		var save = new GameObject("Save").AddComponent<RenderTargetSave>();
		save.renderTextureToSave = new RenderTexture(2, 2, 0);
		// A 2×2 texture of four known colours is copied into the render texture; the saved file
		// must match the source's own PNG encoding byte for byte.
		Graphics.Blit(texture, save.renderTextureToSave);
		save.saveName = "target.png";
		save.SavePNG();
		Assert.Equal(texture.EncodeToPNG(), File.ReadAllBytes(Path.Combine(data, "target.png")));
	}
}
