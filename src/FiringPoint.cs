using UnityEngine;

/// <summary>
/// Marker component; a submarine collects all of these in its children and hands them to each
/// weapon.
/// </summary>
public class FiringPoint : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
