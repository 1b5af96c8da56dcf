/*
 * Plays pooled sound effects and simple clips through two mixer groups. Start builds a fixed pool
 * of AudioSources on one child object and a table of effect configs indexed by ESound. Create pops
 * a pooled Sound off a free-index stack and returns a Handle stamped with a fresh counter. Play
 * picks a random clip and starts it now or after a delay. Update frees finished auto-deleting
 * sounds and starts delayed ones. The static API goes through the single instance set in Start and
 * does nothing outside play mode, while a separate path plays raw clips on growable source lists.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class SFX : MonoBehaviour
{
	/// <summary>
	/// Refers to a pooled Sound by object plus the counter it had when handed out; freeing sets the
	/// Sound's counter to -2 and reallocating gives it a new one, so a kept handle stops validating
	/// once its sound is freed or reused.
	/// </summary>
	public class Handle
	{
		private long m_counter;
		private Sound m_sound;

		public Handle()
		{
			Clear();
		}

		public Handle(Sound s)
		{
			m_sound = s;
			// A free Sound holds -2, so the handle gets -1, which no Sound counter ever equals,
			// and it starts invalid.
			m_counter = !Sound.IsNullOrFree(s) ? s.m_counter : -1;
		}

		public void Clear()
		{
			m_sound = null;
			m_counter = -1L;
		}

		public bool IsValid()
		{
			return m_sound != null && m_sound.m_counter == m_counter;
		}

		public static bool IsNullOrInvalid(Handle h)
		{
			return h == null || !h.IsValid();
		}

		public Sound GetSound()
		{
			return m_sound;
		}

		public static Handle Invalid()
		{
			return new Handle();
		}
	}

	public class SoundEffect
	{
		public SoundEffectConfig m_config;

		public int m_num_instances;
	}

	public class Sound
	{
		public int m_num_plays;

		public AudioSource m_source;

		public SoundEffect m_sound_effect;

		public bool m_delete_when_finished;

		public float m_volume = 1f;

		public float m_pitch = 1f;

		/// <summary>
		/// -2 marks a free slot; AllocSound assigns values from 1 upward, so an allocated sound
		/// always holds a positive counter.
		/// </summary>
		public long m_counter = -2L;

		public int m_clip_idx = -1;

		public int m_slot_idx = -1;

		/// <summary>
		/// Seconds left before a delayed start; zero or below means no start is pending.
		/// </summary>
		public float m_play_after = -1f;

		public static bool IsNullOrFree(Sound s)
		{
			return s == null || s.m_counter <= 0;
		}
	}

	[System.Flags]
	public enum EPlayFlags
	{
		NONE = 0,
		LOOP = 1,
		/// <summary>
		/// DONT_AUTODELETE keeps the sound allocated after it ends so its handle can replay it; the
		/// caller must then free it with Destroy.
		/// </summary>
		DONT_AUTODELETE = 2
	}

	public AudioMixerGroup menuGroup;

	public AudioMixerGroup gameGroup;

	public SoundEffectListConfig m_sound_effect_list;

	public bool m_enable_old_sounds = true;

	private static SFX m_instance;

	private AudioMixerGroup[] m_mixers;

	private Sound[] m_sounds;

	private int[] m_free_sound_indices;

	private int m_num_free_sounds;

	private GameObject m_clip_owner;

	private long m_handle_counter;

	private SoundEffect[] m_sound_effects;

	private List<AudioSource> menuSources = new List<AudioSource>();

	private List<AudioSource> gameSources = new List<AudioSource>();

	private void Start()
	{
		m_instance = this;
		// One entry per ESound value, filled by RefreshSoundEffectList.
		m_sound_effects = new SoundEffect[66];
		// Indexed by the effect config's type: 0 routes to the menu group, 1 to the game group.
		m_mixers = new AudioMixerGroup[2];
		m_mixers[1] = gameGroup;
		m_mixers[0] = menuGroup;
		m_clip_owner = new GameObject("ClipOwner");
		m_clip_owner.transform.parent = transform;
		m_clip_owner.transform.localPosition = Vector3.zero;
		m_clip_owner.transform.localRotation = Quaternion.identity;
		// Counters start at 1, so a live sound never matches the free marker -2 or an invalid
		// handle's -1.
		m_handle_counter = 1L;
		RefreshSoundEffectList();
		// Every pooled source is created up front on ClipOwner, and the free stack starts holding
		// every slot index.
		m_sounds = new Sound[256];
		m_free_sound_indices = new int[m_sounds.Length];
		for (int i = 0; i < m_sounds.Length; i++)
		{
			m_sounds[i] = new Sound();
			m_sounds[i].m_source = m_clip_owner.AddComponent<AudioSource>();
			m_sounds[i].m_source.playOnAwake = false;
			m_sounds[i].m_slot_idx = i;
			m_free_sound_indices[i] = i;
		}
		m_num_free_sounds = m_sounds.Length;
	}

	private void Update()
	{
		for (int i = 0; i < m_sounds.Length; i++)
		{
			Sound sound = m_sounds[i];
			if (sound.m_sound_effect != null)
			{
				// A looping source keeps reporting isPlaying, so it is never freed here and must
				// be stopped or destroyed.
				if (!sound.m_source.isPlaying)
				{
					// Freed only after it has played at least once, so a sound created but not yet
					// played, or still waiting on its delay, stays allocated.
					if (sound.m_delete_when_finished && sound.m_num_plays > 0)
					{
						DestroySound(m_sounds[i]);
					}
					else if (sound.m_play_after > 0.0)
					{
						// Counts the delay down per frame; a 0.5 s delay at 60 fps starts the clip
						// on about the 30th frame.
						sound.m_play_after -= Time.deltaTime;
						if (sound.m_play_after <= 0.0 && sound.m_source.clip != null)
						{
							sound.m_num_plays++;
							sound.m_source.Play();
						}
					}
				}
			}
		}
	}

	private Sound AllocSound()
	{
		if (m_num_free_sounds == 0)
		{
			Debug.Log("WARNING: Out of sounds");
			return null;
		}
		// Pops the top of the free-index stack; FreeSound pushes slots back in the same place.
		Sound sound = m_sounds[m_free_sound_indices[--m_num_free_sounds]];
		sound.m_counter = m_handle_counter++;
		return sound;
	}

	private void FreeSound(Sound s)
	{
		// A counter of 0 is never assigned by AllocSound, so such a sound is refused.
		if (s.m_counter == 0)
		{
			Debug.Log("WARNING: Attempting to free invalid sound");
			return;
		}
		s.m_counter = -2L;
		m_free_sound_indices[m_num_free_sounds] = s.m_slot_idx;
		m_num_free_sounds++;
	}

	private void RefreshSoundEffectList()
	{
		// Slot names are parsed to ESound; names that fail to parse or give INVALID are skipped,
		// and a later slot with the same name replaces an earlier one.
		SoundEffectConfig[] configs = new SoundEffectConfig[66];
		List<SoundEffectListConfig.SoundEffectSlot> slots = m_sound_effect_list.m_slots;
		foreach (SoundEffectListConfig.SoundEffectSlot soundEffectSlot in slots)
		{
			if (soundEffectSlot.effect != null)
			{
				ESound sound_id = ESound.INVALID;
				if (!string.IsNullOrEmpty(soundEffectSlot.name))
				{
					try
					{
						sound_id = (ESound)System.Enum.Parse(typeof(ESound), soundEffectSlot.name);
					}
					catch (System.Exception)
					{
						sound_id = ESound.INVALID;
					}
				}
				if (sound_id != ESound.INVALID)
				{
					configs[(int)sound_id] = soundEffectSlot.effect;
				}
			}
		}
		for (int j = 0; j < 66; j++)
		{
			// An effect whose config is unchanged keeps its object and so its live instance count;
			// a changed config gets a new object counting from zero.
			if (m_sound_effects[j] == null || m_sound_effects[j].m_config != configs[j])
			{
				m_sound_effects[j] = new SoundEffect();
				m_sound_effects[j].m_config = configs[j];
			}
		}
	}

	private Handle CreateInternal(ESound sound_id)
	{
		SoundEffect soundEffect = m_sound_effects[(int)sound_id];
		if (soundEffect.m_config == null)
		{
			return null;
		}
		// A negative max_instances means no cap; with a cap of 3 and three live sounds, a fourth
		// Create returns null.
		if (soundEffect.m_config.max_instances >= 0 && soundEffect.m_num_instances >= soundEffect.m_config.max_instances)
		{
			return null;
		}
		if (soundEffect.m_config.clips.Count == 0)
		{
			return null;
		}
		// All checks run before allocation, so a rejected request never takes a pool slot.
		Sound sound = AllocSound();
		if (sound == null)
		{
			return null;
		}
		soundEffect.m_num_instances++;
		// Resets every per-use field, because the slot may still hold state from its previous
		// user.
		sound.m_volume = 1f;
		sound.m_num_plays = 0;
		sound.m_sound_effect = soundEffect;
		sound.m_delete_when_finished = false;
		sound.m_clip_idx = -1;
		sound.m_pitch = 1f;
		sound.m_play_after = -1f;
		sound.m_source.priority = soundEffect.m_config.priority;
		sound.m_source.volume = 1f;
		sound.m_source.pitch = sound.m_pitch;
		sound.m_source.clip = null;
		sound.m_source.loop = false;
		sound.m_source.outputAudioMixerGroup = m_mixers[(int)soundEffect.m_config.type];
		return new Handle(sound);
	}

	private void DestroySound(Sound sound)
	{
		// Free slots hold -2, so destroying an already freed sound does nothing and its slot index
		// is never pushed twice.
		if (sound != null && sound.m_counter >= 0)
		{
			if (sound.m_source.isPlaying)
			{
				sound.m_source.Stop();
			}
			if (sound.m_sound_effect != null && sound.m_sound_effect.m_num_instances > 0)
			{
				sound.m_sound_effect.m_num_instances--;
			}
			sound.m_sound_effect = null;
			sound.m_clip_idx = -1;
			sound.m_source.clip = null;
			FreeSound(sound);
		}
	}

	private void PlayInternal(Handle handle, EPlayFlags flags, float delay = -1f, float pan = 0f)
	{
		if (!Handle.IsNullOrInvalid(handle))
		{
			Sound sound = handle.GetSound();
			// Picks a clip at random; if the chosen entry has no sound, nothing plays, and an
			// auto-deleting sound is freed at once.
			int index = Random.Range(0, sound.m_sound_effect.m_config.clips.Count);
			SoundEffectConfig.Clip clip = sound.m_sound_effect.m_config.clips[index];
			if (clip != null && clip.sound != null)
			{
				sound.m_clip_idx = index;
				// Auto-delete is on unless the caller passes DONT_AUTODELETE.
				sound.m_delete_when_finished = ((flags & EPlayFlags.DONT_AUTODELETE) == 0);
				sound.m_play_after = delay;
				// The source volume multiplies handle, effect and clip volume: 0.5 × 0.8 × 0.5
				// gives 0.2.
				sound.m_source.volume = sound.m_volume * sound.m_sound_effect.m_config.volume * sound.m_sound_effect.m_config.clips[sound.m_clip_idx].volume;
				sound.m_source.pitch = sound.m_pitch;
				// The pan is scaled per effect: a multiplier of 0.5 turns a pan of 1 into 0.5.
				sound.m_source.panStereo = sound.m_sound_effect.m_config.stereo_multiplier * pan;
				sound.m_source.clip = clip.sound;
				sound.m_source.loop = ((flags & EPlayFlags.LOOP) != 0);
				// A delay of zero or below plays at once; otherwise Update starts the clip when
				// the countdown ends.
				if (sound.m_play_after <= 0.0)
				{
					sound.m_num_plays++;
					sound.m_source.Play();
				}
			}
			else if ((flags & EPlayFlags.DONT_AUTODELETE) == 0)
			{
				DestroySound(sound);
			}
		}
	}

	private void StopInternal(Handle handle)
	{
		if (!Handle.IsNullOrInvalid(handle))
		{
			Sound sound = handle.GetSound();
			// A pending delayed start is dropped too; an auto-deleting sound that never started is
			// freed at once.
			sound.m_play_after = -1f;
			// A playing auto-deleting sound is not freed here; Update sees it idle on a later
			// frame and frees it.
			if (sound.m_source.isPlaying)
			{
				sound.m_source.Stop();
			}
			else if (sound.m_delete_when_finished)
			{
				DestroySound(sound);
			}
		}
	}

	private float GetVolumeInternal(Handle handle)
	{
		if (Handle.IsNullOrInvalid(handle))
		{
			return 0f;
		}
		Sound sound = handle.GetSound();
		return sound.m_volume;
	}

	private void SetVolumeInternal(Handle handle, float volume)
	{
		if (!Handle.IsNullOrInvalid(handle))
		{
			Sound sound = handle.GetSound();
			sound.m_volume = volume;
			// Before Play chooses a clip the index is -1, so the value is only stored and takes
			// effect when Play sets the source volume.
			if (sound.m_clip_idx >= 0)
			{
				sound.m_source.volume = sound.m_volume * sound.m_sound_effect.m_config.volume * sound.m_sound_effect.m_config.clips[sound.m_clip_idx].volume;
			}
		}
	}

	private void SetPanInternal(Handle handle, float pan)
	{
		if (!Handle.IsNullOrInvalid(handle))
		{
			Sound sound = handle.GetSound();
			// Only a playing source is changed; a sound not yet started keeps the pan given to
			// Play.
			if (sound.m_source.isPlaying)
			{
				sound.m_source.panStereo = sound.m_sound_effect.m_config.stereo_multiplier * pan;
			}
		}
	}

	private float GetPanInternal(Handle handle)
	{
		if (Handle.IsNullOrInvalid(handle))
		{
			return 0f;
		}
		Sound sound = handle.GetSound();
		return sound.m_source.panStereo;
	}

	private float GetPitchInternal(Handle handle)
	{
		if (Handle.IsNullOrInvalid(handle))
		{
			return 1f;
		}
		Sound sound = handle.GetSound();
		return sound.m_pitch;
	}

	private void SetPitchInternal(Handle handle, float pitch)
	{
		if (!Handle.IsNullOrInvalid(handle))
		{
			Sound sound = handle.GetSound();
			sound.m_pitch = pitch;
			if (sound.m_clip_idx >= 0)
			{
				sound.m_source.pitch = sound.m_pitch;
			}
		}
	}

	/// <summary>
	/// True only after Start has run and while in play mode, so calls made earlier return defaults
	/// or null.
	/// </summary>
	private static bool SFXEnabled => m_instance != null && Application.isPlaying;

	public static Handle Create(ESound sound)
	{
		if (!SFXEnabled)
		{
			return null;
		}
		return m_instance.CreateInternal(sound);
	}

	public static void Destroy(Handle handle)
	{
		if (SFXEnabled && !Handle.IsNullOrInvalid(handle))
		{
			m_instance.DestroySound(handle.GetSound());
			// Also clears the caller's handle, so later calls through it are ignored.
			handle.Clear();
		}
	}

	public static void Play(Handle handle, float pan = 0f, EPlayFlags flags = EPlayFlags.NONE, float delay = -1f)
	{
		if (SFXEnabled)
		{
			m_instance.PlayInternal(handle, flags, delay, pan);
		}
	}

	public static Handle Play(ESound sound, float pan = 0f, EPlayFlags flags = EPlayFlags.NONE, float delay = -1f)
	{
		if (!SFXEnabled)
		{
			return null;
		}
		// If Create fails, the null handle is passed on, PlayInternal ignores it, and null is
		// returned.
		Handle handle = Create(sound);
		m_instance.PlayInternal(handle, flags, delay, pan);
		// With default flags this handle goes invalid once the sound ends and Update frees it.
		return handle;
	}

	public static Handle Play(string sound_id, float pan = 0f, EPlayFlags flags = EPlayFlags.NONE, float delay = -1f)
	{
		if (!SFXEnabled)
		{
			return null;
		}
		if (!string.IsNullOrEmpty(sound_id))
		{
			// Enum.Parse throws if the text is not an ESound member name.
			ESound sound = (ESound)System.Enum.Parse(typeof(ESound), sound_id);
			return Play(sound, pan, flags, delay);
		}
		return null;
	}

	public static void Stop(Handle handle)
	{
		if (SFXEnabled)
		{
			m_instance.StopInternal(handle);
		}
	}

	public static float GetVolume(Handle handle)
	{
		if (!SFXEnabled)
		{
			return 0f;
		}
		return m_instance.GetVolumeInternal(handle);
	}

	public static void SetVolume(Handle handle, float volume)
	{
		if (SFXEnabled)
		{
			m_instance.SetVolumeInternal(handle, volume);
		}
	}

	public static void MoveVolumeTowards(Handle handle, float target_volume, float delta)
	{
		if (SFXEnabled)
		{
			// Moves by at most delta per call: from 0.2 towards 1 with delta 0.1 gives 0.3.
			SetVolume(handle, Mathf.MoveTowards(GetVolume(handle), target_volume, delta));
		}
	}

	public static float GetPitch(Handle handle)
	{
		if (!SFXEnabled)
		{
			return 0f;
		}
		return m_instance.GetPitchInternal(handle);
	}

	public static void SetPitch(Handle handle, float pitch)
	{
		if (SFXEnabled)
		{
			m_instance.SetPitchInternal(handle, pitch);
		}
	}

	public static void MovePitchTowards(Handle handle, float target_pitch, float delta)
	{
		if (SFXEnabled)
		{
			// While the handle is invalid GetPitch gives 1 and SetPitch ignores the result.
			SetPitch(handle, Mathf.MoveTowards(GetPitch(handle), target_pitch, delta));
		}
	}

	public static void SetPan(Handle handle, float pan = 0f)
	{
		if (SFXEnabled)
		{
			m_instance.SetPanInternal(handle, pan);
		}
	}

	public static float GetPan(Handle handle)
	{
		if (!SFXEnabled)
		{
			return 0f;
		}
		return m_instance.GetPanInternal(handle);
	}

	/// <summary>
	/// Plays a raw clip on the first idle source in the list, adding a new source when all are
	/// busy. Volume is set when a source is created, the pan on every play.
	/// </summary>
	private void PlayInternal(AudioClip clip, List<AudioSource> sources, AudioMixerGroup group, float pan)
	{
		if (!m_enable_old_sounds)
		{
			return;
		}
		AudioSource audioSource = null;
		for (int i = 0; i < sources.Count; i++)
		{
			if (!sources[i].isPlaying)
			{
				audioSource = sources[i];
				break;
			}
		}
		if (audioSource == null)
		{
			// Sources are never removed, so each list grows to the largest number of clips that
			// played at once.
			audioSource = gameObject.AddComponent<AudioSource>();
			audioSource.outputAudioMixerGroup = group;
			audioSource.playOnAwake = false;
			audioSource.volume = 0.5f;
			sources.Add(audioSource);
		}
		audioSource.panStereo = pan;
		audioSource.clip = clip;
		audioSource.Play();
	}

	private void PlayMenuClipInternal(AudioClip clip)
	{
		PlayInternal(clip, menuSources, menuGroup, 0f);
	}

	private void PlayGameClipInternal(AudioClip clip, float pan)
	{
		PlayInternal(clip, gameSources, gameGroup, pan);
	}

	public static void PlayMenuClip(AudioClip clip)
	{
		if (clip != null && m_instance != null)
		{
			m_instance.PlayMenuClipInternal(clip);
		}
	}

	public static void PlayGameClip(AudioClip clip, float pan = 0f)
	{
		if (clip != null && m_instance != null)
		{
			m_instance.PlayGameClipInternal(clip, pan);
		}
	}

	public static void PlayMenuClip(AudioClip[] clips)
	{
		if (clips != null && clips.Length > 0)
		{
			// Random.Range with int arguments excludes the upper bound, so any element can be
			// picked.
			int index = Random.Range(0, clips.Length);
			PlayMenuClip(clips[index]);
		}
	}

	public static void PlayGameClip(AudioClip[] clips, float pan = 0f)
	{
		if (clips != null && clips.Length > 0)
		{
			int index = Random.Range(0, clips.Length);
			PlayGameClip(clips[index], pan);
		}
	}
}
