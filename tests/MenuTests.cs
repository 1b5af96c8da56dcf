/*
 * Tests for the main menu, the map, profiles, the reset dialogue, the flow after a level is
 * finished, the screen animator, state-machine slots, the in-game projection and the objectives
 * panel. Press holds a key for one frame and then steps two more frames. Click invokes a button's
 * onClick directly and then steps two frames. World.Boot returns the data folder; passing that
 * folder back in boots again over the saved files. The state in focus is read through
 * World.Top(StateMachine.TopState).
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
	static void Press(KeyCode key)
	{
		// The key is held for exactly one frame, so the game sees a single press.
		Input.SetKey(key, true);
		Engine.Frame();
		Input.SetKey(key, false);
		Engine.Frames(2);
	}

	static void Click(string button)
	{
		// This calls onClick directly, without Program.Press's visibility checks or its result
		// text.
		GameObject.Find(button).GetComponent<Button>().onClick.Invoke();
		Engine.Frames(2);
	}

	[Fact]
	public void MainMenuOpensMapWhichStartsLevelAndEscapeGoesBack()
	{
		string data = World.Boot(30);
		Assert.Equal("clicked PlayButton", Program.Press("PlayButton"));
		Engine.Frames(30);
		GameObject main = GameObject.Find("MainMenu");
		// MainMenu stays the top state's sub-state with MapMenu above it, and it is hidden by
		// scaling it to zero rather than by deactivating it.
		Assert.Equal("MainMenu", StateMachine.TopState.GetSubState().name);
		Assert.Equal("MapMenu", World.Top(StateMachine.TopState).name);
		Assert.Equal(Vector3.zero, main.transform.localScale);
		// Booting writes a default profile to profile_1.prf in the data folder.
		Assert.True(File.Exists(Path.Combine(data, "profile_1.prf")));
		Assert.Equal("default", ProfileManager.active_profile.user_name);

		Press(KeyCode.Escape);
		Assert.Equal("MainMenu", World.Top(StateMachine.TopState).name);
		Assert.False(UI2Manager.GetMenu("MapMenu").activeSelf);
		Assert.Equal(Vector3.one, main.transform.localScale);

		Click("PlayButton");
		Click("Play");
		// PlayButton and then the map's Play start level 1_1, and the main menu is deactivated.
		Assert.Equal("GameState", World.Top(StateMachine.TopState).name);
		Assert.Equal("1_1", game.CurrentLevel.m_id);
		Assert.False(main.activeSelf);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void ThePlayerAnswersIllFormedCommandsAndRefusesHiddenControlsAndFindsRenamedOnes()
	{
		World.Boot(30);
		// Each ill-formed command must still return true: click with no name, a frame count that
		// is not a number, and an unknown key.
		Assert.True(Program.Run(new[] { "click" }));
		Assert.True(Program.Run(new[] { "frames", "x" }));
		Assert.True(Program.Run(new[] { "key", "Foo" }));
		Program.Press("OptionsButton");
		Engine.Frames(5);
		// The options screen hides PlayButton, so Press refuses it with this text.
		Assert.Equal("refused: PlayButton is hidden", Program.Press("PlayButton"));
		Press(KeyCode.Escape);
		Program.Press("PlayButton");
		Engine.Frames(5);
		Program.Press("DebugOnUnlockAllClick");
		Assert.Equal("clicked Level_1_10", Program.Press("Level_1_10"));
		Engine.Frames(2);
		// The title shows level id 1_10 as "1.10".
		Assert.Equal("1.10", Object.FindObjectOfType<UI2MapMenu>().m_level_title_box.m_text);
		Assert.Equal(0, Engine.exceptionCount);
	}

	static UIMapMenuLevelNode Node(int i)
	{
		return Object.FindObjectOfType<UI2TechTreePanelPopulator>().m_objects[i].m_object.GetComponent<UIMapMenuLevelNode>();
	}

	[Fact]
	public void MapLocksLevelsUntilPlayedAndOpensTheNextSystemAfterItsBoss()
	{
		World.Boot(5);
		game g = game.Instance;
		// Next levels run in order within a system, go on from 1_10 to 2_1, and end after 3_10.
		Assert.Equal("1_3", g.GetNextLevel(g.GetLevel("1_2")).m_id);
		Assert.Equal("2_1", g.GetNextLevel(g.GetLevel("1_10")).m_id);
		Assert.Null(g.GetNextLevel(g.GetLevel("3_10")));
		// Requiring one star keeps 1_3 locked until a goal is met, and removing 1_10's objectives
		// sets up the boss check further down.
		g.GetLevel("1_3").m_required_stars = 1;
		g.GetLevel("1_10").m_objectives = null;

		Click("PlayButton");
		Assert.True(Node(0).m_is_selected);
		Assert.Equal(UIMapMenuLevelNode.EState.Locked, Node(1).m_state);
		// Clicking a locked node leaves the selection on node 0.
		Node(1).OnClick();
		Assert.True(Node(0).m_is_selected);
		UI2MapMenu map = Object.FindObjectOfType<UI2MapMenu>();
		// The up button stays hidden until the next system is open.
		Assert.False(map.m_solarsystem_up_button.activeSelf);

		// The debug buttons complete the selected level, then its first goal.
		Click("DebugOnUnlockSelectedClick");
		Assert.True(Node(1).m_is_selected);
		Click("DebugOnUnlockSelectedClick");
		// 1_3 is still locked after completion alone because it needs one star.
		Assert.Equal(UIMapMenuLevelNode.EState.Locked, Node(2).m_state);
		Click("DebugOnCompletedObjectiveClick");
		// Completing one objective gives one star, which unlocks it.
		Assert.Equal(UIMapMenuLevelNode.EState.Unlocked, Node(2).m_state);
		Assert.Equal(1, Node(2).m_current_star_count);

		Click("DebugOnUnlockAllClick");
		// The boss level, with no goals, hides the goal panels.
		Node(9).OnClick();
		Assert.Equal("1.10", map.m_level_title_box.m_text);
		Assert.All(map.m_goal_panels, p => Assert.False(p.gameObject.activeSelf));
		Click("SolarSystemUpButton");
		Click("SolarSystemUpButton");
		// Two presses of up reach index 2, the third system, which has no up button but does have
		// a down button.
		Assert.Equal(2, map.m_solarsystem_idx);
		Assert.Equal("SOLAR_SYSTEM_3", map.m_solarsystem_title_box.m_text);
		Assert.True(map.m_solarsystem_down_button.activeSelf);
		Assert.False(map.m_solarsystem_up_button.activeSelf);
		// Reloading from disk shows that unlock-all recorded a completion for 3_10 and saved it.
		ProfileManager.Reload();
		Assert.Equal(1, ProfileManager.active_profile.GetOrAddLevel("3_10").completions);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void ProfilesAreSavedFoundAtStartDeletedAndErased()
	{
		string data = World.Boot(2);
		Profile a = ProfileManager.Create();
		Profile b = ProfileManager.Create();
		Assert.Same(a, ProfileManager.active_profile);
		b.user_name = "b";
		b.GetOrAddLevel("1_1").completions = 2;
		ProfileManager.Select(b);
		ProfileManager.Delete(b);
		ProfileManager.Delete(a);
		ProfileManager.Save();
		Assert.False(File.Exists(Path.Combine(data, "profile_1.prf")));

		// This reboots over the same folder, so the profiles are read back from their files: b is
		// active with its two completions, and new ids continue from 3.
		World.Boot(2, data);
		Assert.Equal("b", ProfileManager.active_profile.user_name);
		Assert.Equal(2, ProfileManager.active_profile.GetOrAddLevel("1_1").completions);
		Assert.Equal(3, ProfileManager.Create().id);
		// Clear empties the profiles in memory, and Reload reads both files back, restoring b as
		// active.
		ProfileManager.Clear();
		Assert.Null(ProfileManager.active_profile);
		ProfileManager.Reload();
		Assert.Equal(2, ProfileManager.profiles.Count);
		Assert.Equal("b", ProfileManager.active_profile.user_name);
		ProfileManager.EraseAll();
		Assert.Null(ProfileManager.active_profile);
		// EraseAll clears the active profile and deletes every .prf file.
		Assert.Empty(Directory.GetFiles(data, "*.prf"));
	}

	[Fact]
	public void ResetGameAsksThenErasesTheProfilesForANewDefault()
	{
		World.Boot(5);
		DialogueResetGame reset = Object.FindObjectOfType<DialogueResetGame>();
		// The first request comes before any progress has been made.
		reset.RequestResetGame();
		Assert.Equal("default", ProfileManager.active_profile.user_name);
		ProfileManager.active_profile.GetOrAddLevel("1_1").completions = 1;
		// Progress and a second profile are added so that a reset has something to erase.
		ProfileManager.Create();

		reset.RequestResetGame();
		DialogueManager dialogue = DialogueManager.Instance;
		Assert.Equal("Erase all progress?", dialogue.mainTextBox.m_text);
		Assert.Equal("UI_YES", dialogue.rightButton.m_text);
		// The left button cancels: the dialogue closes and both profiles remain.
		Click("DialogueLeftButton");
		Assert.False(dialogue.dialogPanel.activeSelf);
		Assert.Equal(2, ProfileManager.profiles.Count);

		// A body term with no translation is shown as its key.
		reset.localisedMainBodyText = "NO_SUCH_TERM";
		reset.RequestResetGame();
		Assert.Equal("NO_SUCH_TERM", dialogue.mainTextBox.m_text);
		// The right button confirms: a single default profile with no completions is left.
		Click("DialogueRightButton");
		Assert.False(dialogue.dialogPanel.activeSelf);
		Assert.Single(ProfileManager.profiles);
		Assert.Equal("default", ProfileManager.active_profile.user_name);
		Assert.Equal(0, ProfileManager.active_profile.GetOrAddLevel("1_1").completions);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void ContinueAfterLevel1_4MarksItsTutorialThenOpensTheNextLevelButAfter1_5TheMapFor1_6NeedsMoreStars()
	{
		World.Boot(5);
		ProfileManager.Create();
		// Completing 1_1 to 1_3 makes 1_4 playable.
		foreach (string id in new[] { "1_1", "1_2", "1_3" }) ProfileManager.active_profile.GetOrAddLevel(id).completions = 1;
		GameSettings.SetTutorialsEnabled(false);
		game.Instance.m_requested_level = game.Instance.GetLevel("1_4");
		// Requesting the level and spawning a session state starts it as the map's Play would.
		StateMachine.TopState.SpawnSubState<GameSessionState>("GameSessionState");
		Engine.Frames(2);
		// Setting this flag ends the level; 90 frames are enough to reach the level-complete menu.
		game.Instance.request_finish_level = true;
		Engine.Frames(90);
		Click("ContinueButton");
		// Continuing after 1_4 marks its LowAmmo tutorial as played and opens 1_5's start menu.
		Assert.True(ProfileManager.active_profile.GetPlayedTutorial("LowAmmo"));
		Assert.Equal("1_5", game.CurrentLevel.m_id);
		Assert.Equal("LevelStartMenu", World.Top(StateMachine.TopState).name);

		// Each finished with only its hits goal met: two stars of the five 1_6 needs.
		Assert.True(Program.Click("LevelStartMenu", "OnStartClicked"));
		Engine.Frames(2);
		game.Instance.request_finish_level = true;
		Engine.Frames(90);
		UI2LevelCompleteMenu complete = Object.FindObjectOfType<UI2LevelCompleteMenu>();
		Assert.Equal("3 more stars required", complete.m_more_stars_required_box.m_text);
		Assert.Equal("Exit", complete.m_continue_box.m_text);
		Click("ContinueButton");
		Engine.Frames(30);
		Assert.Equal("MapMenu", World.Top(StateMachine.TopState).name);
		// Node index 5 is the sixth level, 1_6, which stays locked and shows 2 of its 5 stars.
		Assert.Equal(UIMapMenuLevelNode.EState.Locked, Node(5).m_state);
		Assert.Equal("2 / 5", Node(5).m_required_star_box.m_text);
		Assert.False(Object.FindObjectOfType<UI2MapMenu>().m_level_panel.activeSelf);   // no Play for it
		Assert.Equal(0, Engine.exceptionCount);
	}

	/// <summary>
	/// This creates a Text under the parent, with a RectTransform that keeps its local placement.
	/// </summary>
	static Text Label(string name, GameObject parent, string text = "")
	{
		var go = new GameObject(name);
		go.AddComponent<RectTransform>().SetParent(parent.transform, false);
		Text t = go.AddComponent<Text>();
		t.text = text;
		return t;
	}

	// A screen as a scene holds it: its state and animator on the root, and a panel, run by the
	// given animations, with the title and the buttons (each text on a button).
	static T Screen<T>(GameObject go, int buttons, params System.Type[] animations) where T : State
	{
		T screen = go.AddComponent<T>();
		var panel = new GameObject("Panel");
		panel.transform.SetParent(go.transform, false);
		var texts = new Text[buttons];
		for (int i = 0; i < buttons; ++i)
		{
			var b = new GameObject("Button" + i);
			b.transform.SetParent(panel.transform, false);
			b.AddComponent<Button>();
			texts[i] = Label("Text", b);
		}
		typeof(T).GetField("m_buttons").SetValue(screen, texts);
		typeof(T).GetField("m_title").SetValue(screen, Label("Title", panel));
		go.AddComponent<UIScreenAnimator>().m_components = System.Array.ConvertAll(animations, a => (UIBaseAnimationComponent)panel.AddComponent(a));
		return screen;
	}

	// One test for the screen animator: the coroutine that deactivates closed screens is started
	// once per process, on the first world's game.
	[Fact]
	public void MessageBoxNameEntryAndMainMenuScreensOpenAnswerAndCloseAway()
	{
		World.Boot(5);
		game g = game.Instance;
		g.ui_objects.messageboxui = Engine.CreatePrefab("MessageBox");
		// The Destroy exit action is set on the message box.
		Screen<MessageBoxUI>(g.ui_objects.messageboxui, 3, typeof(UIFadeAnimationComponent)).m_exit_action = State.ExitAction.Destroy;
		int answer = -1;
		GameObject box = MessageBoxUI.ShowQuit(r => answer = r);
		// ShowQuit returns the box, which is then spawned in slot 1 of the top state.
		StateMachine.TopState.SpawnSubState(box, 1);
		Engine.Frames(20);
		MessageBoxUI msg = box.GetComponent<MessageBoxUI>();
		Assert.True(UIScreenAnimator.IsOpen(box));
		Assert.Equal("No", msg.m_buttons[1].text);
		// The quit box uses two buttons: the second reads "No" and the third is hidden.
		Assert.False(msg.m_buttons[2].transform.parent.gameObject.activeSelf);
		msg.OnClicked(0);
		Engine.Frames(3);
		Assert.Equal(0, answer);
		// Three frames after the answer, the fade is partway done, with the title's alpha strictly
		// between 0 and 1.
		Assert.InRange(msg.m_title.color.a, 0.01f, 0.99f);
		Engine.Frames(20);
		Assert.False(box.activeSelf);
		// Once the fade ends, the box is inactive and slot 1 is empty.
		Assert.Null(StateMachine.TopState.GetSubState(1));

		g.ui_objects.changenameui = new GameObject("EnterName");
		g.ui_objects.changenameui.SetActive(false);
		EnterNameUI enter = Screen<EnterNameUI>(g.ui_objects.changenameui, 2, typeof(UIScaleAnimationComponent), typeof(UITextAppearAnimationComponent));
		enter.m_exit_action = State.ExitAction.None;
		enter.m_input = new GameObject("Input").AddComponent<InputField>();
		// A persistent listener re-runs the validator on each change, so OK becomes interactable
		// only when the text is non-empty, as in "ann".
		enter.m_input.onValueChanged.AddPersistentListener(enter, "OnChange");
		var appear = enter.GetComponentInChildren<UITextAppearAnimationComponent>(true);
		// With m_include_this off, the appear animation works only on the prompt label: it is
		// shown in full when the screen opens and emptied when it closes.
		appear.m_include_this = false;
		appear.m_targets = new[] { Label("Prompt", g.ui_objects.changenameui, "Who are you?").gameObject };
		string name = null;
		StateMachine.TopState.SpawnSubState(EnterNameUI.Show("NAME", "", false, t => t.Length > 0, (b, t) => name = t), 1);
		Engine.Frames(20);
		Button ok = enter.m_buttons[0].transform.parent.GetComponent<Button>();
		Assert.False(ok.interactable);
		Assert.False(enter.m_buttons[1].transform.parent.gameObject.activeSelf);
		Assert.Equal(Vector3.one, enter.transform.Find("Panel").localScale);
		Assert.Equal("Who are you?", appear.m_targets[0].GetComponent<Text>().text);
		enter.m_input.text = "ann";
		Assert.True(ok.interactable);
		enter.OnClicked(0);
		Engine.Frames(20);
		Assert.Equal("ann", name);
		Assert.Equal("", appear.m_targets[0].GetComponent<Text>().text);
		Assert.False(enter.gameObject.activeSelf);

		// The main menu screen closes under the map screen and opens again when the map leaves.
		g.ui_settings = ScriptableObject.CreateInstance<UISettings>();
		// Opening a new game spawns this map state as the main menu's sub-state.
		g.ui_objects.mapscreenui = new GameObject("MapScreen").AddComponent<State>().gameObject;
		ProfileManager.Create().user_name = "ann";
		var screen = new GameObject("MainMenuScreen");
		screen.SetActive(false);
		MainMenuState main = screen.AddComponent<MainMenuState>();
		screen.AddComponent<UIScreenAnimator>();
		main.HiScoreBox = Label("HiScore", screen);
		main.UserNameBox = Label("UserName", screen);
		main.m_initial_scrolling_text_box = Label("Message", Label("Scroller", screen).gameObject);
		main.m_initial_scrolling_text_box.transform.parent.gameObject.AddComponent<UIFadeAnimationComponent>();
		StateMachine.TopState.SpawnSubState(screen, 1);
		Engine.Frames(20);
		Assert.True(UIScreenAnimator.IsOpen(screen));
		Assert.Equal("ann", main.UserNameBox.text);
		Assert.Equal(2, main.m_scrolling_text_boxes.Count);
		main.OnNewGameClick();
		Engine.Frames(20);
		Assert.Equal("MapScreen", main.GetSubState().name);
		Assert.False(screen.activeSelf);
		// When the map leaves, the main menu screen opens again.
		main.GetSubState().Leave();
		Engine.Frames(20);
		Assert.True(UIScreenAnimator.IsOpen(screen));
		Assert.Equal(0, Engine.exceptionCount);
	}

	// A state whose leave takes the given number of updates.
	class SlowLeave : State
	{
		public int updates;
		/// <summary>
		/// Each call counts down, so with updates = 10 the first nine calls return Continue and the
		/// tenth returns Finished.
		/// </summary>
		public override State.Result OnLeave() { return --updates > 0 ? Result.Continue : Result.Finished; }
	}

	[Fact]
	public void AStateQueuedInTheSlotOfAParentThatLeavesIsReleasedWithIt()
	{
		World.Boot(5);
		State parent = StateMachine.TopState.SpawnSubState<State>("Parent", 1);
		Engine.Frames(2);
		parent.SpawnSubState<SlowLeave>("Child").updates = 10;
		Engine.Frames(2);
		// Next is queued in the parent's slot while Child is still taking ten updates to leave.
		State next = parent.SpawnSubState<State>("Next");
		next.m_exit_action = State.ExitAction.Disable;
		parent.Leave();
		Engine.Frames(20);
		// After the parent leaves, slot 1 is empty and Next has been disabled by its exit action,
		// never left active.
		Assert.Null(StateMachine.TopState.GetSubState(1));
		Assert.False(next.gameObject.activeSelf);
		Assert.Equal(0, Engine.exceptionCount);
	}

	static SpriteRenderer Sprite(string name) { return new GameObject(name).AddComponent<SpriteRenderer>(); }

	static MeshRenderer Mesh(string name)
	{
		MeshRenderer r = new GameObject(name).AddComponent<MeshRenderer>();
		// A blank material is given so the tests can read material properties back.
		r.material = Scenes.BlankMaterial();
		return r;
	}

	[Fact]
	public void ProjectionFollowsTheGunAndObjectivesPanelShowsTheLevelsGoals()
	{
		World.Boot(5);
		// Objective 1 of 1_2 is saved as complete before the level starts.
		ProfileManager.Create().GetOrAddLevel("1_2").SetObjectiveComplete(1, true);
		game.Instance.m_requested_level = game.Instance.GetLevel("1_2");
		StateMachine.TopState.SpawnSubState<GameSessionState>("GameSessionState");
		Engine.Frames(2);

		var go = new GameObject("Projection");
		go.SetActive(false);
		UIProjectionState projection = go.AddComponent<UIProjectionState>();
		projection.m_exit_action = State.ExitAction.Disable;
		projection.m_base_colour = Color.white;
		projection.m_weapon_panels = new[] { Sprite("WeaponA"), Sprite("WeaponB") };
		projection.m_low_ammo_panel = Sprite("LowAmmo");
		projection.m_ammo_bar = Mesh("AmmoBar");
		projection.m_point = Mesh("Point");
		// The projection is built inactive and then spawned into slot 1 of the game state.
		GameState.m_current_game_state.SpawnSubState(projection, 1, false);
		Engine.Frames(10);
		Assert.Equal(gun.instance.current_weapon, projection.m_weapon);
		// With full ammo, both the field and the bar's _Ammo value read 1.
		Assert.Equal(1f, projection.m_ammo, 3);
		// The bar, the point and the new weapon's panel show the computed colour, fade and ammo.
		Assert.Equal(1f, projection.m_ammo_bar.material.GetFloat("_Ammo"), 3);
		Assert.Equal(projection.m_fade, projection.m_point.material.GetColor("_Color").a, 3);
		Assert.True(projection.m_weapon_panel.color.a > 0f);
		projection.Leave();
		Engine.Frames(20);
		Assert.False(go.activeSelf);
		// Leaving disables the projection and empties the slot.
		Assert.Null(GameState.m_current_game_state.GetSubState(1));

		ObjectivesPanel panel = new GameObject("Objectives").AddComponent<ObjectivesPanel>();
		panel.m_info_panels = new ObjectiveInfo[3];
		for (int i = 0; i < 3; ++i)
		{
			panel.m_info_panels[i] = new GameObject("Info" + i).AddComponent<ObjectiveInfo>();
			// The three info panels are disabled, so only the ObjectivesPanel writes their fields.
			panel.m_info_panels[i].enabled = false;
		}
		Engine.Frame();
		Assert.Equal(game.CurrentLevel.m_objectives[0].BuildDescription(), panel.m_info_panels[0].m_text);
		Assert.Equal(1f, panel.m_info_panels[0].m_alpha);
		// The second goal, saved as complete, shows as Success at a quarter alpha, while the first
		// goal shows its description at full alpha.
		Assert.Equal(ObjectiveTracker.State.Success, panel.m_info_panels[1].m_state);
		Assert.Equal(0.25f, panel.m_info_panels[1].m_alpha);
		Assert.Equal(0, Engine.exceptionCount);
	}
}
