/*
 * Serializable asset listing particle emitters, each with a prefab and three per-channel colour
 * inheritance factors.
 */
using UnityEngine;

[System.Serializable]
public class TrailParticleSettings : ScriptableObject
{   
    [System.Serializable]
    public class Emitter
    {
        public GameObject particle_prefab;

        public float inherit_red_map = 1.0f;
        public float inherit_green_map = 1.0f;
        public float inherit_blue_map = 1.0f;
    }

    public Emitter[] emitters = new Emitter[0];
}
