/*
 * On hitting a Gun- or Shield-tagged object, reports a hit of 10 to the game and frees itself to
 * the pool.
 */
using UnityEngine;

public class BigGunBullet : MonoBehaviour
{
	void OnCollisionEnter2D(Collision2D coll) 
	{
		if(coll.gameObject.tag == "Gun" || coll.gameObject.tag == "Shield")
		{
            game.Instance.OnEnemyHitGun(coll.collider, gameObject, 10);
			Pools.Free(gameObject.gameObject);
		}
	}
}
