/*
 * Tests for sound playback, explosion audio, the lightning texture generator, sprite batching, the
 * level background, Hermite strip meshes, camera shake and the upgrades menu. Most tests boot a
 * World, step frames and then read component fields directly. Find wraps FindObjectOfType.
 * StartLevel takes the first node of a solar system's level tree and starts it through
 * LevelTests.Start. Playing lists the SFX object's child AudioSources that are currently playing,
 * which is how the tests count live sounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class EffectsTests
{
	static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

	// The first level of a solar system, started as the map menu's Play does.
	static LevelConfig StartLevel(int system)
	{
		// The tree node's data is cast to LevelConfig; node 0 is the system's first level.
		LevelConfig level = (LevelConfig)game.Instance.m_solarsystems.m_solar_systems[system].m_tree.m_nodes[0].m_data;
		LevelTests.Start(level);
		return level;
	}

	static AudioSource[] Playing() { return Find<SFX>().GetComponentsInChildren<AudioSource>().Where(s => s.isPlaying).ToArray(); }

	[Fact]
	public void SoundPlaysOnItsGroupWithinItsInstanceLimitAndIsFreedWhenDone()
	{
		World.Boot();
		SFX sfx = Find<SFX>();
		SoundEffectConfig effect = sfx.m_sound_effect_list.m_slots.Find(s => s.id == ESound.UI_MENU_SMALL_POSITIVE).effect;
		// With a limit of one instance, the second play at the end of this block must return null
		// while the first is still sounding.
		effect.max_instances = 1;
		// This is the string-id overload with a pan of 0.5, which must reach the source's
		// panStereo and the status line.
		Assert.NotNull(SFX.Play("UI_MENU_SMALL_POSITIVE", 0.5f));
		AudioSource source = Assert.Single(Playing());
		Assert.Same(sfx.menuGroup, source.outputAudioMixerGroup);
		Assert.Same(effect.clips[0].sound, source.clip);
		Assert.Equal(0.5f, source.panStereo);
		Assert.Contains("sound: " + source.clip.name + " on Menu pan 0.5", Program.Status());
		Assert.Null(SFX.Play(ESound.UI_MENU_SMALL_POSITIVE));

		// A delayed game sound starts on the game group after its delay; the finished menu sound
		// has been freed, so the limit lets another play.
		SFX.Play(ESound.SHIELD_UP, 0f, SFX.EPlayFlags.NONE, 0.6f);
		// Forty frames pass both the 0.6 second delay and the end of the short menu sound, so
		// exactly one source, the shield, is left playing.
		Engine.Frames(40);
		source = Assert.Single(Playing());
		Assert.Same(sfx.gameGroup, source.outputAudioMixerGroup);
		Assert.NotNull(SFX.Play(ESound.UI_MENU_SMALL_POSITIVE));

		// A delayed sound stopped before its delay never starts, and a sound whose picked clip has
		// no sound plays nothing; both give their place back at once.
		effect = sfx.m_sound_effect_list.m_slots.Find(s => s.id == ESound.SHIELD_DOWN).effect;
		effect.max_instances = 1;
		// Stop is given the handle of a play that is still waiting out its 0.1 second delay.
		SFX.Stop(SFX.Play(ESound.SHIELD_DOWN, 0f, SFX.EPlayFlags.NONE, 0.1f));
		Engine.Frames(20);
		Assert.DoesNotContain(Playing(), s => s.clip == effect.clips[0].sound);
		AudioClip clip = effect.clips[0].sound;
		// The clip's sound is nulled for just one play and then restored; the next play must still
		// succeed under the limit of one, so the silent play took no instance.
		effect.clips[0].sound = null;
		SFX.Play(ESound.SHIELD_DOWN);
		effect.clips[0].sound = clip;
		Assert.NotNull(SFX.Play(ESound.SHIELD_DOWN));
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void AnExplosionGivenNoStrengthSoundsItsLevelOneBlast()
	{
		World.Boot();
		GameObject blast = Engine.CreatePrefab("Blast");
		ExplosionAudioTrigger trigger = blast.AddComponent<ExplosionAudioTrigger>();
		trigger.m_lvl1_blast_id = "WEAPON_BLASTER_1";
		// A negative tail probability means only the level-one blast is expected, and the
		// assertion requires exactly one playing source.
		trigger.m_tail_probability = -1f;
		Explosion.Create(blast, Vector2.zero);
		Assert.Equal("WEAPON_BLASTER_1", Assert.Single(Playing()).clip.name);
		Assert.Equal(0, Engine.exceptionCount);
	}

	/// <summary>
	/// This subclass exposes the protected CreateBolt, so the test can regenerate the same bolts
	/// from the same seed.
	/// </summary>
	class Bolts : LightningTextureGen
	{
		public List<Line> Bolt(System.Random random) { return CreateBolt(random); }
	}

	[Fact]
	public void LightningTextureHoldsEachBoltsDistanceFieldInItsStripAndChannel()
	{
		Bolts gen = new GameObject("Lightning").AddComponent<Bolts>();
		gen.Rebuild();
		// A 2048×512 target holds four 512-pixel strips side by side, so the second strip starts
		// at x = 512.
		Assert.Equal(2048, gen.m_target.width);
		Assert.Equal(512, gen.m_target.height);

		// The sixth bolt (the rebuild's seed, drawn in order) is in the second strip's green channel.
		var random = new System.Random(1648915044);
		List<LightningTextureGen.Line> bolt = null;
		// Six bolts are drawn in order from the seeded generator, and the sixth is kept.
		for (int i = 0; i < 6; ++i) bolt = gen.Bolt(random);
		float nearest = 1f;
		// The scan runs along row 256 of the strip, skipping the two edge columns.
		for (int x = 1; x < 511; ++x)
		{
			var p = new Vector2(x, 256);
			float dist = bolt.Min(l =>
			{
				// Bolt points are centred on the origin: adding half and scaling by 512 puts (0,
				// 0) at pixel (256, 256).
				Vector2 a = 512f * (l.a + Vector2.one * 0.5f), b = 512f * (l.b + Vector2.one * 0.5f);
				// This is the distance from p to the segment: the projection onto the segment is
				// clamped to [0, length] before measuring.
				return (p - (a + Mathf.Clamp(Vector2.Dot(p - a, (b - a).normalized), 0f, (b - a).magnitude) * (b - a).normalized)).magnitude;
			});
			float g = gen.m_target.GetPixel(512 + x, 256).g;
			// Near a bolt the green value must equal distance/32 within half an 8-bit step; for
			// example, at 8 pixels it must be 0.25 ± 0.002. Farther away it is only bounded below,
			// by distance/32 capped at 1.
			if (dist < 20f) Assert.InRange(g, dist / 32f - 0.5f / 255f, dist / 32f + 0.5f / 255f);
			else Assert.True(g >= Math.Min(1f, dist / 32f) - 0.5f / 255f);
			nearest = Math.Min(nearest, g);
		}
		// A value below 1/32 means the row passes within one pixel of the bolt.
		Assert.True(nearest < 1f / 32f);
	}

	[Fact]
	public void SpriteBatchDrawsItsEnemiesAsOneMeshOfQuads()
	{
		World.Boot(30);
		StartLevel(0);
		EnemyConfig asteroid = Find<SpriteBatchSDF>().SpriteBatchEnemyConfigList.Find(c => c.type == "Asteroid");
		Engine.Frames(5);
		enemy a = game.SpawnEnemyImmediate(asteroid, new Vector2(-3f, 4f), 0f).GetComponent<enemy>();
		enemy b = game.SpawnEnemyImmediate(asteroid, new Vector2(2f, -5f), 0f).GetComponent<enemy>();
		a.gameObject.SetActive(true);
		b.gameObject.SetActive(true);
		MeshRenderer batch = GameObject.Find("SpriteBatchAsteroid").GetComponent<MeshRenderer>();
		// A frame without a physics step gathers none.
		Engine.Frames(2);
		// The batch may turn on one frame later, so one more frame is stepped if it is still
		// disabled.
		if (!batch.enabled) Engine.Frame();

		// A batched enemy's own sprite renderer is switched off.
		Assert.False(a.body_sprite_renderer.enabled);
		Mesh mesh = batch.GetComponent<MeshFilter>().mesh;
		Vector3[] verts = mesh.vertices;
		Vector2[] centres = mesh.uv2;
		// Each four-vertex quad takes six indices.
		Assert.Equal(verts.Length / 4 * 6, mesh.GetIndices(0).Length);
		// The second quad's indices are two triangles sharing the 4–6 diagonal, offset by 4 from
		// the first quad's.
		Assert.Equal(new[] { 4, 5, 6, 4, 6, 7 }, mesh.GetIndices(0).Skip(6).Take(6));
		foreach (enemy e in new[] { a, b })
		{
			// Its quad's corners about the centre, a one unit sprite at the enemy's scale, mirrored
			// when the sprite is turned over; the centre goes in the second uvs.
			Transform t = e.body_sprite_renderer.transform;
			// This is half the width, negated when forward.z is negative; for example, a scale of
			// 2 with forward.z = −1 gives x = −1.
			float x = 0.5f * t.lossyScale.x * Mathf.Sign(t.forward.z);
			// All four vertices of a quad carry its centre in uv2, so the first match must be the
			// quad's first corner.
			int q = Array.IndexOf(centres, (Vector2)t.position);
			Assert.Equal(0, q % 4);
			// Corners 0 and 2 are opposite: bottom-left and top-right, relative to the centre.
			Assert.Equal(new Vector3(-x, -0.5f * t.lossyScale.y, 0f), verts[q]);
			Assert.Equal(new Vector3(x, 0.5f * t.lossyScale.y, 0f), verts[q + 2]);
		}

		// The next frame's mesh is gathered afresh: a freed enemy has left it.
		Pools.Free(a.gameObject);
		Engine.Frames(2);
		if (!batch.enabled) Engine.Frame();
		Assert.DoesNotContain((Vector2)a.body_sprite_renderer.transform.position, batch.GetComponent<MeshFilter>().mesh.uv2);
		Assert.Contains((Vector2)b.body_sprite_renderer.transform.position, batch.GetComponent<MeshFilter>().mesh.uv2);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void BackgroundTakesTheLevelsConfigAndPlaysTheSingularityWhenTheGunDies()
	{
		World.Boot(30);
		BGTest bg = Find<BGTest>();
		LevelConfig level = StartLevel(1);
		Engine.Frames(5);
		Assert.Equal(2, bg.m_current_config);
		Material quad = bg.m_high_quality_quad_container.transform.GetChild(0).GetComponent<Renderer>().material;
		// The level's gradient is bound on the first high quality quad's material.
		Assert.Same(level.m_background_config.m_gradient, quad.GetTexture("_Gradient"));

		// The low quality set shows the config's pre-rendered background instead.
		GameSettings.bEnableHighQualityBackground = false;
		// One frame is enough for the quality setting to swap the containers.
		Engine.Frames(1);
		Assert.False(bg.m_high_quality_quad_container.activeSelf);
		Assert.Same(level.m_background_config.m_pre_rendered_texture, bg.m_low_quality_quad_container.transform.GetChild(0).GetComponent<Renderer>().material.GetTexture("_Background"));
		GameSettings.bEnableHighQualityBackground = true;

		// Killing the gun starts the singularity within 60 frames; 300 more frames end it and
		// return _SingularityMax to 0.
		gun.instance.health = 0f;
		Engine.Frames(60);
		Assert.True(bg.m_singularity_playing);
		Assert.True(quad.GetFloat("_SingularityMax") > 0f);
		Engine.Frames(300);
		Assert.False(bg.m_singularity_playing);
		Assert.Equal(0f, quad.GetFloat("_SingularityMax"));

		// On a camera with no colour correction, enabling still sets up the quads.
		UnityEngine.Object.DestroyImmediate(bg.m_camera.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves>());
		bg.enabled = false;
		GameSettings.bEnableHighQualityBackground = false;
		bg.enabled = true;
		GameSettings.bEnableHighQualityBackground = true;
		// With the setting off, enabling shows the low quality quads at once; the high quality
		// ones come back one frame after the setting is turned on again.
		Assert.True(bg.m_low_quality_quad_container.activeSelf);
		Engine.Frames(1);
		Assert.True(bg.m_high_quality_quad_container.activeSelf);
		Assert.Equal(0, Engine.exceptionCount);
	}

	[Fact]
	public void HermiteStripsWindTheirTrianglesOneWayAndTheirQuadsRoundTheirEdges()
	{
		var points = new[] { new Vector2(0f, 0f), new Vector2(4f, 1f), new Vector2(6f, 5f) };
		var velocities = new[] { new Vector2(2f, 0f), new Vector2(2f, 2f), new Vector2(0f, 3f) };
		var verts = new List<Vector3>();
		var indices = new List<int>();
		// The asserted counts match six sections along the two spans: 6 × 6 indices as triangles,
		// and 6 × 4 as quads.
		Hermite.Triangulate(points, velocities, 3, 0.5f, 0f, verts, new List<Vector2>(), indices);
		Assert.Equal(6 * 6, indices.Count);
		for (int i = 0; i < indices.Count; i += 3)
		{
			Vector3 a = verts[indices[i]], b = verts[indices[i + 1]], c = verts[indices[i + 2]];
			// This is the 2D cross product of b − a and c − a; a negative value means the triangle
			// turns clockwise with y pointing up, and every triangle must do so.
			Assert.True((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x) < 0f);
		}

		verts.Clear();
		indices.Clear();
		Hermite.Rectangulate(points, velocities, 3, 0.5f, 0f, verts, new List<Vector2>(), indices);
		Assert.Equal(6 * 4, indices.Count);
		for (int i = 0; i < indices.Count; i += 4)
			for (int k = 0; k < 4; ++k)
			{
				// Each corner turns the same way as the triangles: a quad in order round its edge.
				Vector3 a = verts[indices[i + k]], b = verts[indices[i + (k + 1) % 4]], c = verts[indices[i + (k + 2) % 4]];
				Assert.True((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x) < 0f);
			}
	}

	[Fact]
	public void CameraShakeDiesAwayAndOneOfNoLengthIsDropped()
	{
		World.Boot();
		Transform cam = Camera.main.transform;
		Vector3 rest = cam.position;
		var none = ScriptableObject.CreateInstance<CameraShakeConfig>();
		none.m_length = 0f;
		CameraShaker.AddShake(none);
		Engine.Frames(1);
		// A shake of zero length leaves the camera exactly at rest.
		Assert.Equal(rest, cam.position);
		var shake = ScriptableObject.CreateInstance<CameraShakeConfig>();
		shake.m_length = 0.5f;
		CameraShaker.AddShake(shake);
		Engine.Frames(5);
		// A half-second shake moves the camera within 5 frames, and 30 more frames bring it back
		// to rest exactly.
		Assert.NotEqual(rest, cam.position);
		Engine.Frames(30);
		Assert.Equal(rest, cam.position);
	}

	[Fact]
	public void UpgradesMenuShowsEachTreesCardsWhichExpandAndCollapse()
	{
		World.Boot(30);
		Assert.Equal("clicked UpgradesButton", Program.Press("UpgradesButton"));
		Engine.Frames(2);
		UI2UpgradesMenu menu = Find<UI2UpgradesMenu>();
		Assert.Equal(3, menu.m_buttons.Length);
		Assert.Equal("clicked UpgradeButton_1", Program.Press("UpgradeButton_1"));
		Engine.Frames(1);
		// Pressing the tree button with index 1 loads that tree into the panel.
		Assert.Same(menu.m_upgrade_list.m_upgrade_trees[1].m_tree, menu.m_tech_tree_panel.m_tech_tree);
		UI2UpgradeNode[] cards = menu.m_tech_tree_panel.m_objects.Select(o => o.m_object.GetComponent<UI2UpgradeNode>()).ToArray();
		Assert.Equal(UI2UpgradeNode.EState.SMALL_COLLAPSED, cards[0].m_state);
		Assert.Equal("Lightning 2", cards[1].m_title_box.m_text);

		cards[0].ToggleExpanded();
		cards[1].ToggleExpanded();
		Engine.Frames(90);
		// Toggling the first card leaves it SMALL_COLLAPSED, while the second card expands to
		// 200×150 and collapses again when toggled back.
		Assert.Equal(UI2UpgradeNode.EState.SMALL_COLLAPSED, cards[0].m_state);
		Assert.True(cards[1].m_expanded_panel.activeSelf);
		Assert.Equal(new Vector2(200f, 150f), ((RectTransform)cards[1].transform).sizeDelta);
		cards[1].ToggleExpanded();
		Engine.Frames(90);
		Assert.True(cards[1].m_collapsed_panel.activeSelf);
		Assert.Equal(0, Engine.exceptionCount);
	}
}
