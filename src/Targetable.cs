/*
 * Marks an object that targeting can pick, and caches its Submarine.
 */
using UnityEngine;

public class Targetable : MonoBehaviour {
    public Submarine Submarine { get; private set; }

    void Awake () {
        Submarine = GetComponent<Submarine>();
    }
}
