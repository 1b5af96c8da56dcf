// MainScene's tutorials: one panel per tutorial under the TutorialManager, named as the game starts
// it, inactive until started, with the texts (their words are terms of the terms file) and the OK
// button its script shows and hides.
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;

public static partial class Scenes
{
	static void BuildTutorials(TutorialManager manager)
	{
		TutorialFireCannon fire = Tutorial<TutorialFireCannon>(manager, "FireCannon");
		fire.m_ok_button = OkButton(fire);
		fire.m_counter_text = Text("CounterText", fire);

		TutorialLightning lightning = Tutorial<TutorialLightning>(manager, "Lightning");
		lightning.m_select_lightning_text = Text("SelectText", lightning, "TUTORIAL_SELECT_LIGHTNING");
		lightning.m_fire_lightning_text = Text("FireText", lightning, "TUTORIAL_FIRE_LIGHTNING");
		lightning.m_ok_button = OkButton(lightning);

		TutorialBeam beam = Tutorial<TutorialBeam>(manager, "Beam");
		beam.m_select_lightning_text = Text("SelectText", beam, "TUTORIAL_SELECT_BEAM");
		beam.m_fire_lightning_text = Text("FireText", beam, "TUTORIAL_FIRE_BEAM");
		beam.m_ok_button = OkButton(beam);

		// The death of a civilian is told by a second panel of the civilian's kind.
		foreach (string name in new[] { "Civilian", "CivilianDeath" })
		{
			TutorialCivilian civilian = Tutorial<TutorialCivilian>(manager, name);
			civilian.m_ok_button = OkButton(civilian);
		}

		TutorialShieldDown down = Tutorial<TutorialShieldDown>(manager, "ShieldDown");
		down.m_ok_button = OkButton(down);

		TutorialShieldRepel repel = Tutorial<TutorialShieldRepel>(manager, "ShieldRepel");
		repel.m_hit_repel_text = Text("HitRepelText", repel, "TUTORIAL_HIT_REPEL");
		repel.m_well_done_text = Text("WellDoneText", repel, "TUTORIAL_WELL_DONE");
		repel.m_bad_luck_text = Text("BadLuckText", repel, "TUTORIAL_BAD_LUCK");
		repel.m_ok_button = OkButton(repel);

		OkButton(Tutorial<TutorialLowAmmo>(manager, "LowAmmo"));

		manager.m_tutorials = manager.GetComponentsInChildren<TutorialBase>(true);
	}

	static T Tutorial<T>(TutorialManager manager, string name) where T : TutorialBase
	{
		GameObject go = UI(name, manager.gameObject);
		go.SetActive(false);
		return Add<T>(go);
	}

	// A text that shows its term's translation; with no term, what the tutorial's script sets.
	static TextMeshProUGUI Text(string name, TutorialBase tutorial, string term = null)
	{
		TextMeshProUGUI text = Add<TextMeshProUGUI>(UI(name, tutorial.gameObject));
		if (term != null) Add<Localize>(text.gameObject).mTerm = term;
		return text;
	}

	static UI2Box OkButton(TutorialBase tutorial)
	{
		UI2Box box = Box("OKButton", tutorial.gameObject);
		box.m_text_box = Add<TextMeshProUGUI>(UI("Text", box.gameObject));
		box.m_text = "UI_OK";
		Add<Button>(box.gameObject).onClick.AddPersistentListener(tutorial, "OnOKClicked");
		return box;
	}
}
