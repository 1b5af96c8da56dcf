/*
 * Asset mapping ESound ids, each with a name, to the SoundEffectConfig used for that sound.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundEffectListConfig : ScriptableObject
{
    [System.Serializable]
    public class SoundEffectSlot
    {
        public ESound id;
        public string name;
        public SoundEffectConfig effect;
    }

    public List<SoundEffectSlot> m_slots;

};
