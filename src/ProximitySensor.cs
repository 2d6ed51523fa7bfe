/*
 * Passes any projectile that enters its trigger to the submarine at the root of its hierarchy, so
 * an idle AI sub can make the shooter its target.
 */
using UnityEngine;

public class ProximitySensor : MonoBehaviour {

    private Submarine m_submarine;

    void Awake () {
        m_submarine = this.GetUltimateParent().GetComponent<Submarine>();
    }

    void OnTriggerEnter (Collider other) {
        var projectile = other.GetComponent<Projectile>();
        if (projectile != null) {
            m_submarine.NotifyProjectile(projectile);
        }
    }
	
	void Update () {
        
    }
}
