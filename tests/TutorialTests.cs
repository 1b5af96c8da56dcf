/*
 * Tests for the tutorial flow: which tutorial starts on each trigger, how it pauses or slows time,
 * what completes it, and which ones are saved as played in the profile. Play boots on a given or
 * new data folder and starts a level. The small helpers read the active tutorial, invoke a
 * button's onClick directly so it works while time is stopped, press a tutorial's OK child, read
 * the played flag, and find the HUD.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TutorialTests
{
	// Boots with a profile (tutorials on, as the settings default) and starts the level as the map
	// menu's Play does.
	static string Play(string id, LevelConfig level = null, string data = null)
	{
		data = World.Boot(20, data);
		LevelTests.Start(level ?? game.Instance.GetLevel(id), true);
		return data;
	}

	/// <summary>
	/// Null when no tutorial is running.
	/// </summary>
	static TutorialBase Active { get { return TutorialManager.Instance.m_active_tutorial; } }

	static void Press(GameObject button) { button.GetComponent<Button>().onClick.Invoke(); }

	static void Ok(TutorialBase tutorial) { Press(tutorial.transform.Find("OKButton").gameObject); }

	static bool Played(string name) { return ProfileManager.active_profile.GetPlayedTutorial(name); }

	static UI2HudController Hud { get { return Object.FindObjectOfType<UI2HudController>(); } }

	[Fact]
	public void TheFirstLevelPausesForTheCannonTutorialUntilOkThenThreeShotsCompleteIt()
	{
		string data = Play("1_1");
		Engine.Frames(90);   // the level's tip comes a second in
		var fire = Assert.IsType<TutorialFireCannon>(Active);
		Assert.Equal("FireCannon", fire.name);
		Assert.True(fire.gameObject.activeInHierarchy);
		// The tutorial pauses the game.
		Assert.Equal(0f, Time.timeScale);
		enemy rock = Object.FindObjectOfType<enemy>();
		Vector2 at = rock.position;
		// A touch before OK does nothing: after 30 frames the rock has not moved.
		Program.Touch(640f, 600f, 1);   // a shot before OK does not count
		Engine.Frames(30);
		Assert.Equal(at, rock.position);

		Ok(fire);
		Assert.Equal(1f, Time.timeScale);
		// The tutorial must still be the active one before each of the three shots; the third
		// completes it.
		for (int i = 0; i < 3; ++i)
		{
			Assert.Same(fire, Active);
			Program.Touch(640f, 600f, 1);
			Engine.Frames(10);
		}
		Assert.Equal("3/3", fire.m_counter_text.text);
		Assert.Null(Active);
		Assert.False(fire.gameObject.activeSelf);
		// With time running again the rock has moved.
		Assert.True(rock.position != at);
		Assert.Equal(0, Engine.exceptionCount);

		// Saved as played: the next time the level starts without it.
		Play("1_1", null, data);
		Engine.Frames(90);
		Assert.True(Played("FireCannon"));
		Assert.Null(Active);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void HudWeaponBoxSelectsItsWeaponAndFillsWithItsAmmo()
	{
		Play("1_5");
		Engine.Frames(30);
		UI2HudController hud = Hud;
		Assert.True(hud.m_on_screen);
		Assert.Equal("1.5", hud.m_level_name_text_box.text);
		Assert.Equal(3, hud.m_objective_grid.m_objects.Length);
		// Weapon box 1 is the lightning.
		UI2WeaponBoxController box = hud.m_weapons_grid.m_objects[1].GetComponent<UI2WeaponBoxController>();
		Press(box.gameObject);
		Engine.Frame();
		Assert.Equal(WeaponType.Lightning, gun.instance.current_weapon);

		Program.Touch(640f, 600f, 30);
		Engine.Frames(2);
		float ammo, max;
		gun.instance.GetAmmo(WeaponType.Lightning, out ammo, out max);
		// Some but not all ammo used, so the fill shows a real fraction, matched to 3 decimals.
		Assert.InRange(ammo, 0.1f, max - 0.1f);
		Assert.Equal(ammo / max, box.m_weapon_fill_image.fillAmount, 3);

		Press(hud.transform.Find("PauseButton").gameObject);
		Engine.Frames(5);
		Assert.Equal("PauseMenu", World.Top(StateMachine.TopState).name);
		// Pausing from the HUD opens the pause menu and takes the HUD off screen.
		Assert.False(hud.m_on_screen);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void LightningAndBeamWaitForTheirWeaponThenOkThenHalfASecondOfFire()
	{
		Play("1_4");
		Engine.Frames(90);
		var lightning = Assert.IsType<TutorialLightning>(Active);
		// OK stays hidden until the lightning is selected.
		Assert.False(lightning.m_ok_button.gameObject.activeSelf);
		Assert.Contains("SelectText: Select the lightning", Program.Screen());
		// The HUD box works even with time stopped.
		Press(Hud.m_weapons_grid.m_objects[1]);   // selected from the HUD while paused
		Engine.Frames(2);
		Assert.True(lightning.m_ok_button.gameObject.activeSelf);
		Assert.Contains("FireText: Fire the lightning\nOKButton: OK\n", Program.Screen().Replace("\r", ""));
		Assert.Equal(0f, Time.timeScale);
		Ok(lightning);
		Assert.Equal(1f, Time.timeScale);
		// Firing for too short a time leaves the tutorial active; the longer burst that follows
		// finishes it.
		Program.Touch(640f, 600f, 20);   // a third of a second is too short
		Assert.Same(lightning, Active);
		Program.Touch(640f, 600f, 40);
		Assert.Null(Active);
		Assert.True(Played("Lightning"));

		// An idle level under the id 1_8, so the beam tutorial starts with nothing spawning.
		Play(null, LevelTests.Idle("1_8"));
		Engine.Frames(90);
		var beam = Assert.IsType<TutorialBeam>(Active);
		Press(Hud.m_weapons_grid.m_objects[2]);
		Engine.Frames(2);
		Ok(beam);
		Program.Touch(640f, 600f, 40);
		Assert.Null(Active);
		Assert.True(Played("Beam"));
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void ShieldDownWaitsForTheShieldAndShieldRepelForTheLevelsEnd()
	{
		Play(null, LevelTests.Idle("idle"));
		Collider2D shield = Object.FindObjectOfType<Shield>().GetComponent<Collider2D>();
		// A 20-point hit on the shield collider brings the shield down and starts its tutorial.
		gun.instance.OnHit(shield, null, 20f);
		var down = Assert.IsType<TutorialShieldDown>(Active);
		Assert.Equal(0f, Time.timeScale);
		Ok(down);
		// OK alone does not finish it; it ends when the shield recharges.
		Assert.Same(down, Active);
		LevelTests.Seconds(2.2f);   // the shield recharges after its 2 s pause
		Assert.Null(Active);
		Assert.True(Played("ShieldDown"));

		enemy rock = LevelTests.Spawn("Asteroid", 0f, 3.5f);
		LevelTests.Seconds(1f);
		TutorialManager.StartTutorial("ShieldRepel");   // as a big gun's first shot does
		var repel = Assert.IsType<TutorialShieldRepel>(Active);
		Ok(repel);
		// After OK the game runs at quarter speed until the ability is used.
		Assert.Equal(0.25f, Time.timeScale);
		Press(Hud.m_abilities_grid.m_objects[0]);
		Engine.Frame();
		Assert.True(repel.m_well_done_text.gameObject.activeSelf);
		// Using the ability shows the well-done text and pauses again.
		Assert.Equal(0f, Time.timeScale);
		Ok(repel);
		Assert.False(repel.gameObject.activeSelf);
		TutorialManager.StartTutorial("Civilian");   // one at a time: it stays active, hidden
		Assert.Same(repel, Active);
		// Dismissed but not yet played: only the level's completion saves it.
		Assert.False(Played("ShieldRepel"));

		TutorialManager.OnLevelCompleted();   // as the level complete menu's Continue does
		Assert.Null(Active);
		Assert.True(Played("ShieldRepel"));
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void CiviliansCompleteOnOkAndLowAmmoIsNeverSavedAsPlayed()
	{
		Play("2_1");
		Engine.Frames(90);
		var civilian = Assert.IsType<TutorialCivilian>(Active);
		Assert.Equal("Civilian", civilian.name);
		Ok(civilian);
		Assert.Null(Active);
		Assert.Equal(1f, Time.timeScale);
		// A human's death starts its own tutorial.
		TutorialManager.OnHumanKilled();
		Assert.Equal("CivilianDeath", Active.name);
		Ok(Active);
		Assert.True(Played("Civilian") && Played("CivilianDeath"));

		// In 1_1 the hint comes with the first weak shot once ammo has been low for 0.2 s.
		Play(null, LevelTests.Idle("1_1"));
		// Marked played so the cannon tutorial does not take over the shots.
		ProfileManager.active_profile.SetPlayedTutorial("FireCannon", true);
		// Ten single shots, six frames apart, leave ammo low, which shows the warning but no
		// tutorial yet.
		for (int i = 0; i < 10; ++i)
		{
			Program.Touch(640f, 600f, 1);
			Engine.Frames(6);
		}
		Assert.Null(Active);
		Assert.Contains("LowAmmoIndicator: low ammo warning", Program.Screen());
		LevelTests.Seconds(0.3f);
		// Ammo has now been low for more than 0.2 s, so this weak shot brings the tutorial.
		Program.Touch(640f, 600f, 1);
		var low = Assert.IsType<TutorialLowAmmo>(Active);
		Assert.Equal(0f, Time.timeScale);
		Ok(low);
		Assert.Null(Active);
		// OK resets the low-ammo timer, and the tutorial is not saved as played, so it can come
		// again.
		Assert.Equal(0f, gun.instance.m_time_with_low_ammo);
		Assert.False(Played("LowAmmo"));

		// Off in the settings, none starts.
		GameSettings.SetTutorialsEnabled(false);
		// With tutorials off in the settings, even a direct start is refused.
		TutorialManager.StartTutorial("LowAmmo");
		Assert.Null(Active);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void ShieldBarCentresItsArcOfBlocksAndGaps()
	{
		World.Boot(1);
		var go = new GameObject("ShieldBar");
		go.AddComponent<RectTransform>();
		var block = new GameObject("Block");
		block.transform.SetParent(go.transform, false);
		block.AddComponent<ArcSegmentBox>();
		// The bar copies its single block child into the full row of blocks.
		ShieldBar bar = go.AddComponent<ShieldBar>();
		bar.m_block_angle_size = 10f;
		bar.m_block_interval_size = 2f;
		Engine.Frame();
		ArcSegmentBox[] blocks = go.GetComponentsInChildren<ArcSegmentBox>();
		Assert.Equal(9, blocks.Length);
		// 9 blocks of 10° plus 8 gaps of 2° span 106°, centred on 0, so the row runs from -53 to
		// 53.
		Assert.Equal(-53f, blocks[0].m_min_angle);   // 9 blocks of 10 and 8 gaps of 2
		Assert.Equal(53f, blocks[8].m_max_angle);
		Assert.Equal(0, Engine.exceptionCount);
	}
}
