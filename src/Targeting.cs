/*
 * Tracks opposing targetables inside this object's trigger, chooses the nearest as the target, and
 * reports a lock once that same target has been held for two seconds. A candidate joins on trigger
 * enter only when its submarine's player flag differs from the owner's, and it leaves on trigger
 * exit or when destroyed. For the player's sub, it beeps when a target is acquired and again when
 * the lock completes, and it draws a spinning reticle over the target that blinks and shrinks
 * while locking.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class Targeting : MonoBehaviour {
    public const float TimeToTarget = 2;
    public const float BlinkRate = 0.1f;

    public const float ReticleSizeFromScreenWidth = 0.03f;
    public const float ReticleRotationSpeed = 90;

    private Submarine m_submarine;

    public Texture2D m_lockingReticle, m_lockedReticle;
    public AudioClip m_BeepBeep, m_Beep;

    public Targetable Target { get; private set; }
    private List<Targetable> m_targets = new List<Targetable>();
    private bool m_hadTarget;
    private bool m_wasLocked;
    public bool PlaySounds { get; set; }
    private AudioSource m_audioSource;
    private float m_targetingBeginTime;

    void Awake () {
        m_submarine = this.GetUltimateParent().GetComponent<Submarine>();
        m_targetingBeginTime = Time.time - TimeToTarget;
        m_audioSource = GetComponent<AudioSource>();
    }

    void Start () {
        m_hadTarget = false;
        m_wasLocked = false;
    }

    float DistanceSquaredToTarget (Targetable target) {
        return (target.transform.position - m_submarine.transform.position).sqrMagnitude;
    }

    public Targetable LockedTarget { get { return LockedOn ? Target : null; } }
    public bool LockedOn { get { return Target != null && Time.time - m_targetingBeginTime >= TimeToTarget; } }

    void Update () {
        // Destroyed targetables compare equal to null in Unity, so they are pruned before the
        // choice.
        m_targets.RemoveAll((Targetable t) => { return t == null; });
        // Picks the largest inverse squared distance, so the nearest candidate is chosen.
        var target = m_targets.ArgMax((Targetable t) => 1 / DistanceSquaredToTarget(t));
        // The target changes only when the current one is gone or has left the trigger, so a
        // nearer newcomer does not restart a lock already in progress.
        if (target != Target) {
            if (Target == null || !m_targets.Contains(Target)) {
                Target = target;
                m_targetingBeginTime = Time.time;
            }
        }
        // Detects the moment a target is acquired and the moment the lock completes. The
        // remembered flags update only while sounds are enabled.
        if (PlaySounds) {
            var hasTarget = Target != null;
            var locked = LockedOn;
            if (hasTarget && !m_hadTarget) {
                m_audioSource.PlayOneShot(m_BeepBeep);
            }
            if (locked && !m_wasLocked) {
                m_audioSource.PlayOneShot(m_Beep, 0.9f);
            }
            m_hadTarget = hasTarget;
            m_wasLocked = locked;
        }
    }

    void OnTriggerEnter (Collider other) {
        var targetable = other.GetComponent<Targetable>();
        if (targetable == null || targetable.Submarine.m_isPlayer == m_submarine.m_isPlayer) {
            return;
        }

        m_targets.Add(targetable);
    }

    void OnTriggerExit (Collider other) {
        var targetable = other.GetComponent<Targetable>();
        if (targetable == null) {
            return;
        }
        m_targets.Remove(targetable);
    }

    void OnGUI () {
        if (!m_submarine.m_isPlayer) {
            return;
        }
        if (Target != null) {
            var showTarget = true;
            // While locking, the reticle is hidden for the first 0.1 s of every 0.3 s, which makes
            // it blink.
            if (!LockedOn && Time.time % (BlinkRate * 3) < BlinkRate) {
                showTarget = false;
            }
            if (Camera.main == null) {
                showTarget = false;
            }
            if (showTarget) {
                var texture = LockedOn ? m_lockedReticle : m_lockingReticle;
                var p = Camera.main.WorldToScreenPoint(Target.transform.position);
                // Screen coordinates start at the bottom but GUI coordinates start at the top, so
                // y is flipped.
                p.y = Screen.height - p.y;

                // The GUI matrix is saved here and restored afterwards, so the rotation affects
                // only this reticle.
                var matrix = GUI.matrix;
                GUIUtility.RotateAroundPivot(Time.time * ReticleRotationSpeed, p);

                float sizeScale = 1;

                if (!LockedOn) {
                    // At 0.5 s of locking extraScale is 2, cubed 8, so the reticle is 9 times
                    // larger and shrinks toward normal as lock nears.
                    float extraScale = 1 / (Time.time - m_targetingBeginTime);
                    extraScale = extraScale * extraScale * extraScale;
                    sizeScale += extraScale;
                }

                // Example: on a screen 800 pixels wide, a locked reticle is 800 * 0.03 = 24 pixels
                // across, centred on the target.
                var reticleSize = Screen.width * ReticleSizeFromScreenWidth * sizeScale;
                var rp = reticleSize / 2;
                GUI.DrawTexture(new Rect(p.x - rp, p.y - rp, reticleSize, reticleSize), texture);

                GUI.matrix = matrix;
            }
        }
    }
}
