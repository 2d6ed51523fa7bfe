using UnityEngine;

/// <summary>
/// Swings the object along world x around its start point.
/// </summary>
public class SineMove : MonoBehaviour {
    Vector3 m_initialPosition;
    float m_period = 15;
    float m_amount = 20;

	// Use this for initialization
	void Start () {
        m_initialPosition = transform.position;
	}
	
	// Update is called once per frame
	void Update () {
        // Cos(pi * t / 15) gives a 30-second full cycle of ±20 units.
        transform.position = m_initialPosition + new Vector3(Mathf.Cos(Mathf.PI * Time.time / m_period) * m_amount, 0, 0);
	}
}
