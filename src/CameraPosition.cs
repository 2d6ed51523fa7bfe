/*
 * Marks the child transform where a player submarine places the camera it spawns.
 */
using UnityEngine;

public class CameraPosition : MonoBehaviour {
	public Camera m_camera;
}
