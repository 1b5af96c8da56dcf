// Sound and effects: the sound list SFX builds its effects from, one effect per sound id with a
// blank clip of a set length, the camera's shaker, the background's configs (the menu's, then one
// per solar system, which its levels take), the enemies drawn in sprite batches, and the
// UI2Scene's upgrades menu, which the main menu opens.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>Half a second, the length of every sound's blank clip.</summary>
	const int SoundSamples = 22050;

	static BGRendererConfig[] s_backgrounds;

	// The main camera's effects: SFX's sound list, the camera shaker and the levels' backgrounds.
	static void BuildEffects(GameObject camera, SFX sfx)
	{
		sfx.m_sound_effect_list = Config<SoundEffectListConfig>();
		sfx.m_sound_effect_list.m_slots = new List<SoundEffectListConfig.SoundEffectSlot>();
		foreach (ESound id in Enum.GetValues(typeof(ESound)))
		{
			if (id == ESound.INVALID) continue;
			SoundEffectConfig effect = Config<SoundEffectConfig>();
			effect.name = id.ToString();
			effect.type = id.ToString().StartsWith("UI_") ? ESoundType.MENU : ESoundType.GAME;
			effect.clips.Add(new SoundEffectConfig.Clip { sound = AudioClip.Create(id.ToString(), SoundSamples, 1, 44100, false) });
			sfx.m_sound_effect_list.m_slots.Add(new SoundEffectListConfig.SoundEffectSlot { id = id, name = id.ToString(), effect = effect });
		}
		Add<CameraShaker>(camera);

		List<SolarSystemConfig.Entry> systems = camera.GetComponent<game>().m_solarsystems.m_solar_systems;
		s_backgrounds = new BGRendererConfig[1 + systems.Count];
		for (int i = 0; i < s_backgrounds.Length; ++i)
		{
			s_backgrounds[i] = Config<BGRendererConfig>();
			s_backgrounds[i].m_gradient = new Texture2D(4, 1) { name = "Gradient" + i };
			s_backgrounds[i].m_pre_rendered_texture = new Texture2D(4, 4) { name = "Background" + i };
		}
		for (int i = 0; i < systems.Count; ++i)
			foreach (TechTreeNode node in systems[i].m_tree.m_nodes)
				((LevelConfig)node.m_data).m_background_config = s_backgrounds[1 + i];
	}

	// Asteroids and swarmers, the most numerous enemies, are drawn in a batch each, a quad of a
	// 100 pixel (one unit) sprite per enemy.
	static void BuildSpriteBatches(SpriteBatchSDF batches, game g)
	{
		batches.SpriteBatchEnemyConfigList = new List<EnemyConfig>();
		batches.SpriteBatchSizeList = new List<int>();
		batches.SpriteBatchMaterialList = new List<Material>();
		foreach (SolarSystemConfig.Entry system in g.m_solarsystems.m_solar_systems)
			foreach (TechTreeNode node in system.m_tree.m_nodes)
				foreach (LevelConfig.Wave wave in ((LevelConfig)node.m_data).m_waves)
					for (EnemyConfig e = wave.m_enemy; e != null; e = e.child)
					{
						if ((e.type != "Asteroid" && e.type != "Swarmer") || batches.SpriteBatchEnemyConfigList.Contains(e)) continue;
						e.sprite_batch_name = e.type;
						batches.SpriteBatchEnemyConfigList.Add(e);
						batches.SpriteBatchSizeList.Add(128);
						Material m = BlankMaterial();
						m.mainTexture = new Texture2D(100, 100);
						batches.SpriteBatchMaterialList.Add(m);
					}
	}

	// The upgrades menu: a tab per upgrade tree of the list, and the shown tree's cards, laid out
	// by the tech tree populator; a card expands and collapses when clicked.
	static void BuildUpgradesMenu(GameObject root, UI2Manager manager)
	{
		UI2MenuComponent state;
		GameObject go = Menu("UpgradesMenu", root, out state);
		state.OnBackButtonClicked.AddPersistentListener(state, "Leave");
		manager.m_menu_templates.Add(go);

		GameObject tab = Prefab("UpgradeButton");
		tab.AddComponent<RectTransform>();
		Add<Image>(tab);
		UI2UpgradeButton button = Add<UI2UpgradeButton>(tab);
		button.m_image = Add<Image>(UI("Icon", tab));
		Add<Button>(tab).onClick.AddPersistentListener(button, "OnClick");
		UI2GridPopulator tabs = Add<UI2GridPopulator>(UI("Tabs", go));
		tabs.m_prefab = tab;
		// The menu's script is on a child after the tabs, so that their grid has started (and
		// emptied itself) before the menu fills it and reads its buttons.
		UI2UpgradesMenu menu = Add<UI2UpgradesMenu>(UI("Upgrades", go));
		menu.m_upgrade_list = UpgradeList();
		menu.m_button_grid = tabs;

		GameObject card = Prefab("UpgradeNode");
		card.AddComponent<RectTransform>();
		UI2UpgradeNode node = Add<UI2UpgradeNode>(card);
		node.m_small_width = 100f;
		node.m_big_width = 200f;
		node.m_collapsed_height = 50f;
		node.m_expanded_height = 150f;
		node.m_collapsed_panel = UI("Collapsed", card);
		node.m_expanded_panel = UI("Expanded", card);
		node.m_title_box = Box("Title", card);
		node.m_description_box = Box("Description", node.m_expanded_panel);
		node.m_purchase_button = Box("Purchase", node.m_expanded_panel);
		node.m_equip_button = Box("Equip", node.m_expanded_panel);
		Add<Button>(card).onClick.AddPersistentListener(node, "ToggleExpanded");
		UI2TechTreePanelPopulator tree = Add<UI2TechTreePanelPopulator>(UI("UpgradeTree", go));
		tree.m_lines = Add<UILines>(UI("Lines", go));
		tree.m_prefab = card;
		tree.m_register_node_event = new UI2TechTreePanelPopulator.RegisterNodeEvent();
		tree.m_register_node_event.AddPersistentListener(menu, "ConfigureNodeCallback");
		tree.m_transform_event = new UI2TechTreePanelPopulator.TransformPositionEvent();
		tree.m_transform_event.AddPersistentListener(menu, "TransformPositionCallback");
		menu.m_tech_tree_panel = tree;
		// The player's `click` finds a control by its name: each card is named after its upgrade
		// (a space as '_').
		Naming(() =>
		{
			foreach (UI2UpgradeNode n in tree.GetComponentsInChildren<UI2UpgradeNode>())
				if (n.m_node != null) n.name = n.m_node.m_name.Replace(' ', '_');
		});

		GameObject main = manager.m_menu_templates.Find(t => t.name == "MainMenu");
		GameObject open = UI("UpgradesButton", main);
		UI2OpenSubMenuButton opener = Add<UI2OpenSubMenuButton>(open);
		opener.m_menu_name = "UpgradesMenu";
		Add<Button>(open).onClick.AddPersistentListener(opener, "OnClick");
	}

	// A tree per weapon: a root upgrade and two that follow from it.
	static UpgradeListConfig UpgradeList()
	{
		UpgradeListConfig list = Config<UpgradeListConfig>();
		list.m_upgrade_trees = new List<UpgradeListConfig.Entry>();
		foreach (string weapon in new[] { "Blaster", "Lightning", "Beam" })
		{
			TechTree tree = Config<TechTree>();
			tree.name = weapon;
			TechTreeNode first = tree.CreateNode();
			first.m_name = weapon;
			first.m_description = weapon + " upgrades";
			first.m_editor_rect = new Rect(0, 0, 100, 50);
			for (int i = 1; i <= 2; ++i)
			{
				TechTreeNode next = tree.CreateNode();
				next.m_name = weapon + " " + (i + 1);
				next.m_description = weapon + " level " + (i + 1);
				next.m_editor_rect = new Rect(200, (i - 1.5f) * 100, 100, 50);
				tree.LinkNodes(first, next);
			}
			Sprite icon = Sprite.Create(BlankTexture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
			icon.name = weapon;
			list.m_upgrade_trees.Add(new UpgradeListConfig.Entry { m_name = weapon, m_tree = tree, m_icon = icon });
		}
		return list;
	}
}
