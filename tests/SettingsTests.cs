/*
 * Tests for settings: options that survive a reboot, config decimals that parse the same under any
 * culture, where auto setup takes its quality level from, and a resolution change that times out
 * and reverts. OpenOptions presses the main menu's options button and waits five frames for the
 * menu. Each test boots the world, changes something, then boots again on the same data folder or
 * reads the files written there.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
	static UI2OptionsManager OpenOptions()
	{
		Assert.Equal("clicked OptionsButton", Program.Press("OptionsButton"));
		Engine.Frames(5);
		return Object.FindObjectOfType<UI2OptionsManager>();
	}

	[Fact]
	public void OptionsVolumeAndLanguagePersistAcrossARestart()
	{
		string data = World.Boot(30);
		UI2OptionsManager options = OpenOptions();
		// The music slider value passes straight to the mixer's MusicVolume, read back after the
		// reboot.
		options.musicSlider.value = -20f;
		// One click on the language button moves from English to French.
		Assert.True(Program.Click("OptionsMenu", "OnLangaugeButtonClicked"));
		Assert.Equal("Français", options.languageButtonLoc.GetComponent<Text>().text);

		// An unsaved change is dropped when the menu is left with back.
		options.tutorialsDropdown.value = 1;
		Program.Run(new[] { "key", "Escape" });
		Engine.Frames(2);
		Assert.True(GameSettings.GetTutorialsEnabled());
		Assert.Equal("MainMenu", World.Top(StateMachine.TopState).name);

		// Forced back to English before the reboot so that French can only come from the saved
		// settings, and reset again at the end so later tests start in English.
		LocalizationManager.CurrentLanguage = "English";
		World.Boot(10, data);
		float volume;
		GameSettings.Instance.audioMix.GetFloat("MusicVolume", out volume);
		Assert.Equal(-20f, volume);
		Assert.Equal("French", LocalizationManager.CurrentLanguage);
		Assert.Contains("\"musicVolume\":-20", File.ReadAllText(Path.Combine(data, "settings.nss")));
		Assert.Equal(0, Engine.exceptionCount);
		LocalizationManager.CurrentLanguage = "English";
	}

	[Fact]
	public void ConfigDecimalsApplyWithADotUnderACommaCulture()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// fr-FR uses a comma for decimals, yet "2.5" must still parse, and a leading "+" adds to
		// the current value: 2.5 + 0.25 = 2.75.
		CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
		try
		{
			GameConfig config = ScriptableObject.CreateInstance<GameConfig>();
			Assert.True(config.ApplyValue(config, "spawn_time", "2.5"));
			Assert.True(config.ApplyValue(config, "spawn_time", "+0.25"));
			Assert.Equal(2.75f, config.spawn_time);
		}
		finally { CultureInfo.CurrentCulture = culture; }
	}

	// Quality levels: the guess is MobileMedium (1), the packaged list says 5 for this device, the
	// config server's platforms.json says 4 and a frame rate of 30.
	[Fact]
	public void AutoSetupTakesPackagedThenSavedThenDownloadedSettings()
	{
		string platforms = ConfigServer.platformsFile, data;
		// No platforms file can be downloaded, so only the packaged and saved settings apply until
		// it is restored.
		ConfigServer.platformsFile = "none.json";
		try
		{
			data = World.Boot(1);
			Assert.Equal(5, QualitySettings.GetQualityLevel());
			// A saved file older than the packaged settings' version is passed over.
			File.WriteAllText(Path.Combine(data, "auto_setup_parameters.json"), "{\"version\":0,\"qualitySettingIndex\":3,\"frameRate\":50}");
			World.Boot(1, data);
			Assert.Equal(5, QualitySettings.GetQualityLevel());
			File.WriteAllText(Path.Combine(data, "auto_setup_parameters.json"), "{\"version\":1,\"qualitySettingIndex\":3,\"frameRate\":50}");
			World.Boot(1, data);
			Assert.Equal(3, QualitySettings.GetQualityLevel());
			Assert.Equal(50, Application.targetFrameRate);
		}
		finally { ConfigServer.platformsFile = platforms; }

		World.Boot(1, data);
		// The download arrives in the background, so frames are pumped, 5 ms apart and at most 500
		// times, until its frame rate of 30 applies; it is then written to the saved file.
		for (int i = 0; i < 500 && Application.targetFrameRate != 30; ++i)
		{
			Thread.Sleep(5);
			Engine.Frame();
		}
		Assert.Equal(4, QualitySettings.GetQualityLevel());
		Assert.Contains("\"frameRate\":30", File.ReadAllText(Path.Combine(data, "auto_setup_parameters.json")));
	}

	[Fact]
	public void ResolutionChangeIsRevertedWhenTheDialogueTimesOut()
	{
		World.Boot(30);
		UI2OptionsManager options = OpenOptions();
		// Picks the last resolution, which applies at once; left unanswered, the dialogue counts
		// down and then restores 1280 and closes.
		options.resolutionDropdown.value = options.resolutionDropdown.options.Count - 1;
		Assert.True(Program.Click("OptionsMenu", "ApplySettings"));
		Assert.Equal(1920, Screen.width);
		Engine.Frames(30);
		Assert.Equal("Keep this resolution? Reverting in 9 s", DialogueManager.Instance.mainTextBox.m_text);
		Engine.Frames(600);
		Assert.Equal(1280, Screen.width);
		Assert.False(DialogueManager.Instance.dialogPanel.activeSelf);
	}
}
