/*
 * Base class for fired objects, holding their shooter, their aim target and their team.
 */
using UnityEngine;

[System.Serializable]
public abstract class Projectile : MonoBehaviour {
    public GameObject Source { get; set; }
    public Targetable Target { get; set; }
    public Team Team { get; set; }
}
