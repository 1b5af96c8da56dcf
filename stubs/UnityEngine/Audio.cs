// Stand-in for the Unity engine's audio (AudioSource, AudioClip): keeps state and plays nothing. A
// source counts as playing from Play until its clip's length (at its pitch) has passed in Time.time,
// or for as long as it loops.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		int m_samples;
		int m_channels;
		int m_frequency;
		bool m_stream;

		AudioClip() { }

		public float length { get { return m_frequency > 0 ? (float)m_samples / m_frequency : 0f; } }

		/// <summary>A blank clip of the given length, as the engine makes one from code.</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			if (lengthSamples <= 0) throw new ArgumentException("Length of created clip must be larger than 0");
			if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0");
			if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0");
			return new AudioClip { name = name, m_samples = lengthSamples, m_channels = channels, m_frequency = frequency, m_stream = stream };
		}
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public float panStereo;
		public bool loop;
		public bool playOnAwake = true;
		public int priority = 128;
		public AudioMixerGroup outputAudioMixerGroup;

		[NonSerialized] bool m_playing;
		[NonSerialized] bool m_paused;
		[NonSerialized] float m_start;		// Time.time at which the clip's position was 0
		[NonSerialized] float m_paused_at;	// the position kept while paused
		[NonSerialized] float m_one_shots_end = float.NegativeInfinity;

		float Speed { get { return Math.Abs(pitch); } }

		// Seconds of the clip played so far (not wrapped for loops).
		float Played { get { return m_paused ? m_paused_at : Math.Max(0f, (Time.time - m_start) * Speed); } }

		public bool isPlaying
		{
			get
			{
				if (Time.time < m_one_shots_end) return true;
				if (!m_playing || m_paused || clip == null) return false;
				return loop || Played < clip.length;
			}
		}

		public float time
		{
			get
			{
				if (clip == null || !m_playing) return 0f;
				float t = Played;
				float len = clip.length;
				return loop && len > 0f ? t % len : Math.Min(t, len);
			}
			set
			{
				float t = Math.Max(0f, value);
				if (m_paused) m_paused_at = t;
				else m_start = Time.time - (Speed > 0f ? t / Speed : 0f);
			}
		}

		public void Play() { PlayDelayed(0f); }

		public void PlayDelayed(float delay)
		{
			if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
			m_playing = clip != null;
			m_paused = false;
			m_start = Time.time + Math.Max(0f, delay);
		}

		public void Stop()
		{
			m_playing = false;
			m_paused = false;
			m_one_shots_end = float.NegativeInfinity;
		}

		void OnEnable() { if (playOnAwake && clip != null) Play(); }
		void OnDisable() { Stop(); }
	}
}
