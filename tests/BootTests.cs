using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void BootOpensMainMenuWithSettingsAndProfilesLoaded()
	{
		string data = World.NewDataFolder();
		Directory.CreateDirectory(data);
		File.WriteAllText(Path.Combine(data, "settings.nss"), "{\"musicVolume\":-12.0}");
		World.Boot(30, data);
		Assert.Equal("MainMenu", World.Top(StateMachine.TopState).name);
		float volume;
		Assert.True(GameSettings.Instance.audioMix.GetFloat("MusicVolume", out volume));
		Assert.Equal(-12f, volume);

		// The main menu's play button makes and saves a "default" profile; the next start selects it.
		Assert.Null(ProfileManager.active_profile);
		Assert.Equal("clicked PlayButton", Program.Press("PlayButton"));
		World.Boot(10, data);
		Assert.Equal("default", ProfileManager.active_profile.user_name);
		Assert.Equal(0, Engine.exceptionCount);
	}
}
