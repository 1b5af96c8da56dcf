// MainScene: the game object with its components and configs, the managers beside it, and the
// prefabs its fields point at. Config values are in the plainest form that plays.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityStandardAssets.ImageEffects;

public static partial class Scenes
{
	static void BuildMain()
	{
		GameObject go = Obj("Game");
		go.tag = "MainCamera";
		Camera cam = Add<Camera>(go);
		cam.orthographic = true;
		cam.orthographicSize = 10f;
		go.transform.position = new Vector3(0f, 0f, -10f);
		Add<TouchPad>(go);
		Add<FPSDisplay>(go).enabled = false;
		Add<ObjectiveTracker>(go);
		Add<MotionBlur>(go);
		Add<Bloom>(go);
		Add<Antialiasing>(go);
		game g = Add<game>(go);
		g.enemy_prefabs = new List<game.EnemyTypePrefab>();
		g.weapons = new List<game.WeaponInfo>();
		g.rating_text = new List<TextAsset>();
		g.cursor = BlankTexture;
		g.ui_objects = new game.UIObjects();
		g.ui_objects.debugui = Obj("DebugUI", go);
		g.ui_objects.debugui.SetActive(false);
		g.ui_objects.liveupdate = Obj("LiveUpdate", go);
		g.ui_objects.liveupdate.SetActive(false);
		g.effects = new game.Effects();
		g.m_game_config = Config<GameConfig>();

		GameObject managers = Obj("Managers");
		Add<ProfileManager>(managers);
		GameSettings settings = Add<GameSettings>(managers);
		settings.audioMix = new AudioMixer("AudioMixer");
		Add<GameSettingsAutoSelector>(managers);
		Add<AchievementsManager>(managers);
		SFX sfx = Add<SFX>(managers);
		sfx.menuGroup = settings.audioMix.FindMatchingGroups("Menu")[0];
		sfx.gameGroup = settings.audioMix.FindMatchingGroups("Game")[0];
		sfx.m_sound_effect_list = Config<SoundEffectListConfig>();
		sfx.m_sound_effect_list.m_slots = new List<SoundEffectListConfig.SoundEffectSlot>();
		Add<TutorialManager>(managers);
		SpriteBatchSDF batches = Add<SpriteBatchSDF>(managers);
		batches.SpriteBatchEnemyConfigList = new List<EnemyConfig>();
		batches.SpriteBatchSizeList = new List<int>();
		batches.SpriteBatchMaterialList = new List<Material>();

		GameObject events = Obj("EventSystem");
		Add<EventSystem>(events);
		Add<StandaloneInputModule>(events);
		Add<TouchInputModule>(events);
	}

	static void BuildBackgroundScene()
	{
		GameObject go = Obj("BackgroundTests");
		BGTest bg = Add<BGTest>(go);
		bg.m_camera = Add<Camera>(Obj("BGCamera", go));
		Add<ColorCorrectionCurves>(bg.m_camera.gameObject);
		bg.m_configs = new[] { Config<BGRendererConfig>() };
		bg.m_low_quality_quad_container = Obj("LowQuality", go);
		bg.m_high_quality_quad_container = Obj("HighQuality", go);
		foreach (GameObject container in new[] { bg.m_low_quality_quad_container, bg.m_high_quality_quad_container })
			Add<MeshRenderer>(Obj("Quad", container)).material = BlankMaterial();
		bg.m_distortNoiseCamera = Add<Camera>(Obj("DistortNoiseCamera", go));
		bg.m_colourNoiseCamera = Add<Camera>(Obj("ColourNoiseCamera", go));
		bg.m_distortNoiseQuad = Obj("DistortNoiseQuad", go);
		Add<MeshRenderer>(bg.m_distortNoiseQuad).material = BlankMaterial();
		bg.m_colourNoiseQuad = Obj("ColourNoiseQuad", go);
		Add<MeshRenderer>(bg.m_colourNoiseQuad).material = BlankMaterial();
	}
}
