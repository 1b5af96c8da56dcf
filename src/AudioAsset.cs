/*
 * Sound asset data: an instance cap, an overall volume, and clips that each carry their own volume
 * and weight.
 */
using UnityEngine;

[System.Serializable]
public class AudioAsset : ScriptableObject
{
    [System.Serializable]
    public class Clip
    {
        public AudioClip sound;
        public float volume = 1;
        public float weight = 1;
    };

    public int max_instances = 1;
    public float volume = 1;
    public Clip[] clips = new Clip[0];
};
