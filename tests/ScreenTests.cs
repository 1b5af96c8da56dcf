/*
 * Tests for what screens and HUD parts show: map goal panels from the profile, tips panels by
 * context, HUD placement, human state icons, a pooled heart popup, a text's appear sound and the
 * shield and health bars. Escape holds the key down for exactly one frame, then lets two more
 * frames pass so the menu change takes effect. Tests step the engine a frame at a time, read
 * widgets directly or through Program.Screen text, and end with no exceptions caught.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests
{
	static void Escape()
	{
		Input.SetKey(KeyCode.Escape, true);
		Engine.Frame();
		Input.SetKey(KeyCode.Escape, false);
		Engine.Frames(2);
	}

	[Fact]
	public void TheMapsGoalPanelsShowEachGoalTickedAsTheProfileHasIt()
	{
		World.Boot(20);
		// A fresh profile with only its second goal (index 1) done, set before the map is opened.
		ProfileManager.Create().GetOrAddLevel("1_1").SetObjectiveComplete(1, true);
		Program.Press("PlayButton");
		Engine.Frames(5);
		UI2GoalPanel[] goals = Object.FindObjectOfType<UI2MapMenu>().m_goal_panels;
		// Panels are indexed from 0, but their labels count from 1.
		Assert.Equal("Goal 2", goals[1].m_goal_number_box.m_text);
		Assert.Equal(game.Instance.GetLevel("1_1").m_objectives[1].BuildDescription(), goals[1].m_goal_box.m_text.Trim());
		// The first hexagon toggle of each panel mirrors the profile's flag for that goal.
		Assert.Equal(new[] { false, true, false }, goals.Select(g => g.m_hexagon_grid.m_objects[0].GetComponent<UI2HexagonToggle>().m_state));
		Assert.Equal(new[] { "FAIL", "PASS", "FAIL" }, goals.Select(g => g.m_pass_fail_box.m_text));
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void TipsShowTheOpeningMenusPanelOrWhilePlayingTheLevelsAndTheirCloseKeepsThePause()
	{
		World.Boot(30);
		// The panel array is read before the menu opens; the name of the one active panel shows
		// which context was chosen.
		GameObject[] panels = UI2Manager.GetMenu("TipsMenu").GetComponent<UI2TipsMenu>().m_panels;
		Assert.Equal("clicked TipsButton", Program.Press("TipsButton"));
		Engine.Frames(2);
		Assert.Equal(new[] { "MainMenu" }, panels.Where(p => p.activeSelf).Select(p => p.name));
		Program.Press("CloseTipsButton");
		Engine.Frames(2);
		// Tips opened from the main menu leave time running when closed.
		Assert.Equal(1f, Time.timeScale);

		LevelTests.Start(game.Instance.GetLevel("1_2"));
		Escape();
		Assert.Equal("clicked TipsButton", Program.Press("TipsButton"));
		Engine.Frames(2);
		Assert.Equal(new[] { "1.2" }, panels.Where(p => p.activeSelf).Select(p => p.name));
		Program.Press("CloseTipsButton");
		Engine.Frames(2);
		// Closing tips opened from the pause menu keeps the game paused until Resume.
		Assert.Equal(0f, Time.timeScale);
		Program.Press("ResumeButton");
		Engine.Frames(2);
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void TheHudWaitsOffScreenWhileALoadedLevelHasNoGun()
	{
		World.Boot(20);
		// Setting the level without starting it gives no gun, so the HUD must stay off screen.
		game.CurrentLevel = game.Instance.GetLevel("1_1");
		Engine.Frames(2);
		Assert.False(Object.FindObjectOfType<UI2HudController>().m_on_screen);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void TheHudAndTheGunShowEachHumansState()
	{
		// Three waves that spawn nothing, each counted for the human it would drop.
		World.Boot(20);
		LevelConfig level = LevelTests.Idle("idle");
		level.m_waves[0].m_drops_powerup = LevelTests.Enemy("PUHuman");
		// The same wave is added twice more, so three waves each count one human drop.
		level.m_waves.Add(level.m_waves[0]);
		level.m_waves.Add(level.m_waves[0]);
		LevelTests.Start(level);
		// The first human is killed, the second saved, and the third is still incoming.
		game.Spawner.OnHumanKilled();
		game.Spawner.OnHumanSaved();
		LevelTests.Seconds(0.5f);
		// Takes the text after ": " on every screen line that mentions a human, in screen order.
		string[] shown = Program.Screen().Split('\n').Where(l => l.Contains(": human ")).Select(l => l.Substring(l.IndexOf(": ") + 2).Trim()).ToArray();
		// Each state appears twice, in one set for each of the two displays.
		Assert.Equal(new[] { "human killed", "human saved", "human incoming", "human killed", "human saved", "human incoming" }, shown);
		Assert.Equal(0, Engine.exceptionCount);
	}

	// A heart popup taken again from its pool shows its new text and animates again; a text's
	// looping sound stops when the text is hidden before it has all appeared.
	[Fact]
	public void AReusedHeartPopupAnimatesAgainAndAHiddenTextStopsItsLoopSound()
	{
		World.Boot(5);
		game.Instance.ui_settings = ScriptableObject.CreateInstance<UISettings>();
		GameObject hud = new GameObject("Hud");
		hud.AddComponent<RectTransform>();
		GameObject prefab = Scenes.Prefab("Heart");
		prefab.AddComponent<RectTransform>();
		prefab.AddComponent<GainHeartAnimation>();
		Scenes.UI("CountBox", prefab).AddComponent<Text>();
		GameObject heart = null;
		foreach (string text in new[] { "+1", "+2" })
		{
			// The second allocation must return the popup freed by the first, as the next
			// assertion checks.
			GameObject popup = Pools.Alloc(prefab, hud.transform, Pools.AllocFlags.NONE);
			Assert.True(heart == null || heart == popup);
			heart = popup;
			heart.GetComponent<GainHeartAnimation>().text = text;
			heart.SetActive(true);
			Engine.Frames(3);
			Assert.Equal(text, heart.transform.Find("CountBox").GetComponent<Text>().text);
			// A scale strictly between 0 and 1 shows the pop-in animation is running again, not
			// stuck at its start or end.
			Assert.InRange(heart.transform.localScale.x, 0.001f, 1f);
			LevelTests.Seconds(2.2f);
			// After 2.2 s the popup has switched itself off, which frees it for the next
			// allocation.
			Assert.False(heart.activeSelf);
		}

		Text story = new GameObject("Story").AddComponent<Text>();
		story.text = "A long story";
		TextAppear appear = story.gameObject.AddComponent<TextAppear>();
		appear.Open();
		Engine.Frames(5);
		Assert.Contains("sound: UI_TEXT_APPEAR_LOOP", Program.Status());
		// Hiding the text before it has fully appeared must stop the looping sound by the next
		// frame.
		story.gameObject.SetActive(false);
		Engine.Frame();
		Assert.DoesNotContain("UI_TEXT_APPEAR_LOOP", Program.Status());
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void TheWorldHudsBarsFallWithTheGunsShieldAndHealthAndGoWithIt()
	{
		LevelTests.PlayIdle();
		game.Instance.invincible = false;
		LevelTests.Spawn("Asteroid", 0f, 4f, 0f, -6f);
		LevelTests.Spawn("Asteroid", 0f, -4f, 0f, 6f);
		// One rock hits from above and one from below, and the bars read as lit blocks out of
		// their total.
		LevelTests.Seconds(0.3f);
		Assert.Contains("ShieldBar: shield 0 of 9 blocks lit", Program.Screen());
		Assert.Contains("HealthBar: health 2 of 2 blocks lit", Program.Screen());
		LevelTests.Spawn("Asteroid", 0f, 4f, 0f, -6f);
		LevelTests.Seconds(0.5f);
		Assert.Contains("ShieldBar: shield 5 of 9 blocks lit", Program.Screen());
		Assert.Contains("HealthBar: health 1 of 2 blocks lit", Program.Screen());
		LevelTests.Spawn("Asteroid", 0f, 4f, 0f, -6f);
		LevelTests.Seconds(0.3f);
		LevelTests.Spawn("Asteroid", 0f, 4f, 0f, -6f);
		LevelTests.Seconds(0.5f);
		Assert.Equal(0f, gun.instance.health);
		// Once the gun's health reaches 0 the health bar leaves the screen with it.
		Assert.DoesNotContain("HealthBar", Program.Screen());
		Assert.Equal(0, Engine.exceptionCount);
	}
}
