/*
 * Seeded pseudo-random generator that advances a 64-bit state through Utils.WangHash; the outputs
 * depend only on the seed and that hash.
 */
using UnityEngine;

public class SpawnerRand {
	public long rand_hash;
	
	public SpawnerRand(long seed = 2188599553L) {
		rand_hash = seed;
		// Discards the first 16 states, so the raw seed is never returned.
		for(int i = 0; i < 16; i++) RandLong ();
	}
	
	public long RandLong() {
		long r = rand_hash;
		rand_hash = Utils.WangHash (rand_hash);
		return r;
	}
	
	public uint RandUInt() {
		return (uint)RandLong ();
	}
	
	public float RandFloat() {
		// The low 32 bits over UInt32.MaxValue give a value from 0 to 1 inclusive.
		return Mathf.Clamp01((float)(RandUInt () / ((double)System.UInt32.MaxValue)));
	}
	
	public float RandFloat(float min, float max) {
		return Mathf.Lerp (min, max, RandFloat ());
	}
}
