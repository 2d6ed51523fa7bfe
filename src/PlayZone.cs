/*
 * Acts as a scene-wide singleton that finds spawn points inside its collider's bounds, away from
 * submarines, and respawns submarines after a delay. GetClearPoint first tries random points
 * around the given position, then random points around the zone's own centre, and finally falls
 * back to that centre. Respawn waits the submarine respawn time, spawns the prefab at a clear
 * point and passes the new instance to the caller's callback.
 */
using UnityEngine;
using System.Collections;
using System;

public class PlayZone : MonoBehaviour {

    public static PlayZone Instance { get; private set; }

    public Submarine m_submarine;

    void Awake () {
        Instance = this;
    }

    Vector3? TryAndGetClearPoint (Vector3 from, float minRadius, float maxRadius, float clearRadius) {
        // Tries up to 100 random candidates. A null result tells the caller that every candidate
        // was near a submarine.
        for (int i = 0; i < 100; ++i) {
            var randomDirection = UnityEngine.Random.onUnitSphere;
            var randomDistance = UnityEngine.Random.Range(minRadius, maxRadius);
            var candidate = from + randomDirection * randomDistance;
            var isClear = true;
            // A candidate outside the zone is moved to the nearest point on its bounds, so results
            // always lie within the box.
            if (!collider.bounds.Contains(candidate)) {
                candidate = collider.ClosestPointOnBounds(candidate);
            }
            // A very short upward sphere sweep serves as an overlap test. Any hit whose root
            // object has a Submarine rejects the candidate.
            var hits = Physics.SphereCastAll(candidate, clearRadius, Vector3.up, 0.1f);
            foreach (var hit in hits) {
                var submarine = hit.collider.GetUltimateParent().GetComponent<Submarine>();
                if (submarine != null) {
                    isClear = false;
                    break;
                }
            }
            if (isClear) {
                return candidate;
            }
        }
        return null;
    }

    public Vector3 GetClearPoint (Vector3 from, float minRadius, float maxRadius, float clearRadius) {
        var result = TryAndGetClearPoint(from, minRadius, maxRadius, clearRadius);
        if (result != null) {
            return result.Value;
        }
        // The second attempt is centred on the zone itself and uses a zero minimum radius.
        result = TryAndGetClearPoint(transform.position, 0, maxRadius, clearRadius);
        if (result != null) {
            return result.Value;
        }
        return transform.position;
    }

    public void Respawn (Team team, bool isPlayer, Action<Submarine> callback) {
        StartCoroutine(RespawnRoutine(team, callback));
    }

    public IEnumerator RespawnRoutine (Team team, Action<Submarine> callback) {
        yield return new WaitForSeconds(Submarine.RespawnTime);
        // Example: this asks for a point 30 to 100 units from the zone's centre with no submarine
        // within 40 units.
        var position = Instance.GetClearPoint(transform.position, 30, 100, 40);
        var submarine = (Submarine)Instantiate(m_submarine, position, Quaternion.identity);
        callback(submarine);
    }
}
