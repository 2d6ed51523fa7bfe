/*
 * Tracks hit points and destroys a chosen object, by default its own, once damage takes them to
 * zero or below.
 */
using UnityEngine;

public class Health : MonoBehaviour {
	public float m_maxHealth;
	private float m_health;
	public GameObject m_toDestroy;

	public float HealthLeft { get { return m_health; } }

	public void DealDamage (float damage) {
		m_health -= damage;
		if (m_health <= 0) {
			Destroy(m_toDestroy);
		}
	}

	// Use this for initialization
	void Start () {
		m_health = m_maxHealth;
		if (m_toDestroy == null) {
			m_toDestroy = gameObject;
		}
	}
}
