// MainScene's tutorials: one panel per tutorial under the TutorialManager, named as the game starts
// it, inactive until started, with the texts and the OK button its script shows and hides.
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public static partial class Scenes
{
	static void BuildTutorials(TutorialManager manager)
	{
		TutorialFireCannon fire = Tutorial<TutorialFireCannon>(manager, "FireCannon");
		fire.m_ok_button = OkButton(fire);
		fire.m_counter_text = Text("CounterText", fire);

		TutorialLightning lightning = Tutorial<TutorialLightning>(manager, "Lightning");
		lightning.m_select_lightning_text = Text("SelectText", lightning);
		lightning.m_fire_lightning_text = Text("FireText", lightning);
		lightning.m_ok_button = OkButton(lightning);

		TutorialBeam beam = Tutorial<TutorialBeam>(manager, "Beam");
		beam.m_select_lightning_text = Text("SelectText", beam);
		beam.m_fire_lightning_text = Text("FireText", beam);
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
		repel.m_hit_repel_text = Text("HitRepelText", repel);
		repel.m_well_done_text = Text("WellDoneText", repel);
		repel.m_bad_luck_text = Text("BadLuckText", repel);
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

	static TextMeshProUGUI Text(string name, TutorialBase tutorial)
	{
		return Add<TextMeshProUGUI>(UI(name, tutorial.gameObject));
	}

	static UI2Box OkButton(TutorialBase tutorial)
	{
		UI2Box box = Box("OKButton", tutorial.gameObject);
		Add<Button>(box.gameObject).onClick.AddPersistentListener(tutorial, "OnOKClicked");
		return box;
	}
}
