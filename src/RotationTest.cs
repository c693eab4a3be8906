/*
 * Logs once at startup the dot products between the normalized direction to _aim and this object's
 * forward and up axes.
 */
using UnityEngine;

public class RotationTest : MonoBehaviour {
	public Transform _aim;
	void Start () {
		Vector3 dir = _aim.position - transform.position;
		Vector3 aimDir = dir.normalized;
		Debug.Log(Vector3.Dot(aimDir, transform.forward));
		Debug.Log(Vector3.Dot(transform.forward, aimDir));
		Debug.Log(Vector3.Dot(aimDir, aimDir));
		Debug.Log(Vector3.Dot(transform.forward, transform.up));
	}
	
	void Update () {
		
	}
}
