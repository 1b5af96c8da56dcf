/*
 * Each frame, in the editor too, sets the Barrel child's rotation to -angle degrees about z and
 * places it localDistance from localOrigin along its rotated up axis.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TurretAim : MonoBehaviour {
	public float angle;
	public Vector3 localOrigin;
	public float localDistance;
	private Transform barrel;
	// Use this for initialization
	void Start () {
		barrel = transform.Find( "Barrel" );
	}
	
	// Update is called once per frame
	void Update () {
		Quaternion turretRotation = Quaternion.AngleAxis( -angle, Vector3.forward );
		barrel.transform.rotation = turretRotation;
		barrel.transform.localPosition = localOrigin + localDistance * (turretRotation * Vector3.up );
	}
}
