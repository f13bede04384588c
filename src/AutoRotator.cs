/*
 * Spins the object about axis by speed degrees per second, in self or world space.
 */
using UnityEngine;

public class AutoRotator : MonoBehaviour
{
	public Vector3 axis = Vector3.up;
	public Space space = Space.Self;
	public float speed = 1; 
	
	void Update()
	{
		transform.Rotate(axis, speed * Time.deltaTime, space);
	}
}
