/*
 * Sound effect settings: type, instance cap, volume, priority, stereo scaling and a clip list. The
 * static pan multiplier is shared by every config and is not saved with the asset.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundEffectConfig : ScriptableObject
{
    public static float s_pan_width_multipler = 0.0333f;

    [System.Serializable]
    public class Clip
    {
        public bool _is_initialized = false;
        public AudioClip sound;
        public float volume = 1;
    }

    public ESoundType type = ESoundType.GAME;
    public int max_instances = -1;
    public float volume = 1;
    public int priority = 128;
    public float stereo_multiplier = 1;
    public List<Clip> clips = new List<Clip>();
};
