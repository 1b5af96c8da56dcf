/*
 * Each frame, steers an enemy's velocity toward its frozen velocity while frozen and otherwise
 * back toward its starting velocity, keeping its up axis along the direction of travel.
 */
using UnityEngine;

public class asteroid : MonoBehaviour {

	private enemy enemy_component;

	void OnEnable(){
		enemy_component = GetComponent<enemy> ();
		transform.rotation = Quaternion.FromToRotation (Vector3.up, new Vector3 (enemy_component.starting_velocity.x, enemy_component.starting_velocity.y));
	}

	void Update () {

		if( enemy_component.is_frozen){
			enemy_component.InterpolateTowardsFrozenVelocity ();
		}else{
			enemy_component.InterpolateTowardsStartingVelocity (0.01f);
		    // Rotation is skipped below a speed of about 0.03, where the velocity gives no usable
		    // direction.
		    if(enemy_component.velocity.sqrMagnitude > 0.001f){
		    	transform.rotation = Quaternion.FromToRotation (Vector3.up, new Vector3 (enemy_component.velocity.x, enemy_component.velocity.y));
		    }
	    }

	}
}
