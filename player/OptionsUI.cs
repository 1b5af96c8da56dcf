// The UI2Scene's options menu, which the main menu opens, with the objects UI2OptionsManager uses,
// the resolution dialogue, the revert on back and the exit-game dialogue.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public static partial class Scenes
{
	/// <summary>
	/// Needs a child named MainMenu already under root: Transform.Find returns null otherwise, and
	/// reading gameObject from that null throws. Listeners are bound by target and method name, so
	/// each string must name a method of its target.
	/// </summary>
	static void BuildOptionsMenu(GameObject root, UI2Manager manager)
	{
		UI2MenuComponent menu;
		GameObject go = Menu("OptionsMenu", root, out menu);
		// Menu and the open button's m_menu_name both use the string OptionsMenu; change them
		// together.
		manager.m_menu_templates.Add(go);
		GameObject open = UI("OptionsButton", root.transform.Find("MainMenu").gameObject);
		UI2OpenSubMenuButton open_button = Add<UI2OpenSubMenuButton>(open);
		open_button.m_menu_name = "OptionsMenu";
		Add<Button>(open).onClick.AddPersistentListener(open_button, "OnClick");

		UI2OptionsManager options = Add<UI2OptionsManager>(go);
		options.musicSlider = VolumeSlider("MusicSlider", go, options, "OnMusicVolumeChanged");
		options.sfxSlider = VolumeSlider("SFXSlider", go, options, "OnSFXVolumeChanged");
		// With a null method Choice adds no listener, so the resolution and full-screen choices
		// call nothing on options when picked.
		options.resolutionDropdown = Choice("ResolutionDropdown", go, options, null);
		// Entry 0 is UI_YES and entry 1 is UI_NO; because terms are given, Choice also adds a
		// LocalizeDropdown here.
		options.fullScreenDropdown = Choice("FullScreenDropdown", go, options, null, "UI_YES", "UI_NO");
		options.languageDropdown = Choice("LanguageDropdown", go, options, "OnLangaugeChanged");
		options.tutorialsDropdown = Choice("TutorialsDropdown", go, options, "OnTutorialsEnabledChanged", "UI_YES", "UI_NO");
		options.qualityDropdown = Choice("QualityDropdown", go, options, "OnQualityChanged");
		// No terms were passed, so Choice added no LocalizeDropdown; this one is the only one on
		// the quality dropdown.
		options.qualitySettingsLocalizeDropdown = Add<LocalizeDropdown>(options.qualityDropdown.gameObject);
		options.languageButtonLoc = Add<Localize>(TextButton("LanguageButton", go, options, "OnLangaugeButtonClicked").gameObject);
		options.tutorialsButtonLoc = Add<Localize>(TextButton("TutorialsButton", go, options, "OnTutorialButtonClicked").gameObject);
		options.qualityButtonText = TextButton("QualityButton", go, options, "OnQualityButtonClicked");
		options.standaloneBuildOptionElements = options.mobileBuildOptionElements = options.lowPowerModeElements = new GameObject[0];
		options.audioSourceForTestSound = Add<AudioSource>(go);
		UIButton("ApplyButton", go, options, "ApplySettings");

		DialogueResolutionChange resolution = Add<DialogueResolutionChange>(UI("ResolutionDialogue", go));
		resolution.localisedMainBodyText = "UI_DIALOGUE_RESOLUTION_CONFIRM";
		resolution.localisedLeftButtonText = "UI_NO";
		resolution.localisedRightButtonText = "UI_YES";
		// Only the UI_NO button gets a listener here, to RevertResolution; the UI_YES button gets
		// none from this method.
		resolution.OnLeftButtonClick.AddPersistentListener(resolution, "RevertResolution");
		options.dialogueResolutionChange = resolution;

		// Back drops the unsaved changes, then leaves the menu.
		DialogueOptionsRevertUnsaved revert = Add<DialogueOptionsRevertUnsaved>(go);
		revert.optionsManager = options;
		// Back calls only restoreGameSettings; Leave runs when the revert component raises
		// OnDialogueFinished.
		menu.OnBackButtonClicked.AddPersistentListener(revert, "restoreGameSettings");
		revert.OnDialogueFinished.AddPersistentListener(menu, "Leave");

		DialogueExitGame exit = Add<DialogueExitGame>(UI("ExitGameButton", go));
		Add<Button>(exit.gameObject).onClick.AddPersistentListener(exit, "ShowExitGameDialogue");
		exit.OnAutoExit.AddPersistentListener(manager, "QuitApplication");
	}

	// Volume in decibels, down to the mixer's -80.
	static Slider VolumeSlider(string name, GameObject parent, UI2OptionsManager options, string method)
	{
		Slider slider = Add<Slider>(UI(name, parent));
		// The range runs from -80 to 0, so full volume is the top end and nothing above 0 dB can
		// be picked.
		slider.minValue = -80f;
		slider.maxValue = 0f;
		slider.onValueChanged.AddPersistentListener(options, method);
		return slider;
	}

	static Dropdown Choice(string name, GameObject parent, UI2OptionsManager options, string method, params string[] terms)
	{
		Dropdown dropdown = Add<Dropdown>(UI(name, parent));
		if (method != null)
			dropdown.onValueChanged.AddPersistentListener(options, method);
		// Terms are appended after any existing options, in the order passed; with no terms,
		// params gives an empty array, so nothing is added and no LocalizeDropdown is made.
		foreach (string term in terms)
			dropdown.options.Add(new Dropdown.OptionData(term));
		if (terms.Length > 0)
			Add<LocalizeDropdown>(dropdown.gameObject);
		return dropdown;
	}

	/// <summary>
	/// The Text goes on the object UIButton returns; the language and tutorials buttons then get a
	/// Localize on that same object.
	/// </summary>
	static Text TextButton(string name, GameObject parent, UI2OptionsManager options, string method)
	{
		return Add<Text>(UIButton(name, parent, options, method));
	}
}
