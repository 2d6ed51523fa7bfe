/*
 * Simulates and steers a submarine, whether a player or the AI drives it. A SubmarineControl holds
 * the wanted direction on each axis: the input handler fills it for player subs, and an AI
 * coroutine fills it for the others every 0.5 to 1 second. FixedUpdate eases local velocity and
 * yaw rate toward the targets those directions imply, applies them to the rigidbody and fires the
 * first weapon. Static created and destroyed events link subs to the input handler and to each
 * other's AI targets, and destruction spawns an explosion and asks the play zone for a
 * replacement.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public class SubmarineControl {
    public AccelerationDirection AccelerationDirection;
    public YawDirection YawDirection;
    public PitchDirection PitchDirection;
    public StrafeDirection StrafeDirection;
    public bool FirePressed;
}

public class Submarine : MonoBehaviour {
    /// <summary>
    /// These cap local speed on each axis and the yaw rate, and the accelerations are the change
    /// per second toward those caps. Example: from rest, forward speed reaches 6 after 6 / 4 = 1.5
    /// s.
    /// </summary>
    const float MaximumForwardVelocity = 6;
    const float MaximumRotationalVelocity = 0.8f;
    const float MaximumVerticalVelocity = 3.5f;
    const float MaximumStrafeVelocity = 4;
    const float ForwardAcceleration = 4;
    const float RotationalAcceleration = 0.6f;
    const float VerticalAcceleration = 2;
    const float StrafeAcceleration = 1;

    /// <summary>
    /// Seconds between a sub's destruction and the spawn of its replacement, as used by PlayZone.
    /// </summary>
    public const float RespawnTime = 7;

    /// <summary>
    /// AI decisions run every 0.5 to 1 second, with the random extra delay chosen anew for each
    /// wait.
    /// </summary>
    const float AiInterval = 0.5f;
    const float AiLoseTargetDistance = 50;
    /// <summary>
    /// The AI compares this against squared distances, so it needs no square roots.
    /// </summary>
    const float AiLoseTargetDistanceSquared = AiLoseTargetDistance * AiLoseTargetDistance;

    /// <summary>
    /// Control is created in Start and read every FixedUpdate.
    /// </summary>
    public SubmarineControl Control { get; set; }
    
    public bool m_isPlayer;

    private float m_rotationalVelocity;
    public List<Weapon> m_weapons;
    /// <summary>
    /// Velocity in the sub's own frame: x is strafe, y is vertical and z is forward. Each physics
    /// step rotates it into world space.
    /// </summary>
    Vector3 m_localSpeed = Vector3.zero;

    private Targeting m_targeting;
    public Team m_team;

    private Camera m_camera;

    private Submarine m_aiTarget = null;
    private Vector3 m_aiWanderTarget;
    /// <summary>
    /// Colour of the editor debug sphere, showing which AI branch ran most recently.
    /// </summary>
    private Color m_aiZoneDebugColor;

    public ParticleSystem m_explosion;
    
    /// <summary>
    /// These events are shared by all subs, and every sub listens to the destroyed event so it can
    /// drop a dead AI target.
    /// </summary>
    public static event Action<Submarine> OnSubmarineDestroyed;
    public static event Action<Submarine> OnSubmarineCreated;

    private List<FiringPoint> m_firingPoints;

    void Awake () {
        m_targeting = GetComponentInChildren<Targeting>();
        // Subscribed here and removed in OnDestroy, so the static event never keeps references to
        // destroyed subs.
        OnSubmarineDestroyed += HandleSubmarineDestroyed;
        // The firing points are gathered in Awake so that Start can pass them to each weapon's
        // Reset.
        m_firingPoints = GetComponentsInChildren<FiringPoint>().ToList();
    }

	// Use this for initialization
	void Start () {
        m_aiZoneDebugColor = Color.clear;
        Control = new SubmarineControl();
        m_aiWanderTarget = transform.position;
        foreach (var weapon in m_weapons) {
            weapon.Reset(m_firingPoints);
        }
        // m_isPlayer must already be set at this point, whether by the inspector, by the input
        // handler's Awake or by the respawn callback.
        if (m_isPlayer) {
            s_playerSubmarine = this;

            var cameraPosition = GetComponentInChildren<CameraPosition>();
            // The camera is spawned as a child of the CameraPosition marker so it follows the sub.
            // It is kept in m_camera so it can be handed off when the sub is destroyed.
            m_camera = (Camera)Instantiate(cameraPosition.m_camera, cameraPosition.transform.position, cameraPosition.transform.rotation);
            m_camera.transform.parent = cameraPosition.transform;

            m_team = Team.Player;
            // When the camera has a depth-of-field effect, its focus is pointed at this sub.
            var dofs = m_camera.GetComponent<DepthOfFieldScatter>();
            if (dofs != null) {
                dofs.focalTransform = transform;
            }
            m_targeting.PlaySounds = true;
        }
        else {
            StartCoroutine(AiRoutine());
            m_team = Team.Enemy;
            m_targeting.PlaySounds = false;
        }
	}
    
    void OnDestroy () {
        OnSubmarineDestroyed -= HandleSubmarineDestroyed;
        // During application quit, destruction skips the explosion, the events and the respawn.
        if (HUD.ApplicationHasQuit) {
            return;
        }
        // The camera is copied into a local so the respawn callback can still reach it after this
        // sub is gone.
        var camera = m_camera;
        if (camera != null) {
            // Detaching the camera keeps it alive when this sub's hierarchy is destroyed. It is
            // destroyed only inside the respawn callback, after the replacement exists.
            camera.transform.parent = null;
        }
        // The event is raised before the respawn request, so the input handler and other subs' AI
        // drop this sub first.
        if (OnSubmarineDestroyed != null) {
            OnSubmarineDestroyed(this);
        }

        var explosion = (ParticleSystem)Instantiate(m_explosion, transform.position, transform.rotation);
        Destroy(explosion.gameObject, 10);

        // The callback runs right after the new sub is spawned and before its Start runs. It
        // copies the team and player flag onto the new sub, so the new sub's Start sets up as a
        // player or as AI, and then announces it.
        PlayZone.Instance.Respawn(m_team, m_isPlayer, (Submarine sub) => {
            sub.m_team = m_team;
            sub.m_isPlayer = m_isPlayer;
            if (camera != null) {
                Destroy(camera.gameObject);
            }
            if (OnSubmarineCreated != null) {
                OnSubmarineCreated(sub);
            }
        });
    }
	
	void FixedUpdate () {
        // Every axis follows the same pattern: pick a target speed from the control direction,
        // then move the current value toward it by acceleration times the time step, clamping so
        // it never passes the target.
        float targetVerticalVelocity = 0;
        switch (Control.PitchDirection) {
            case PitchDirection.Down:
                targetVerticalVelocity = -MaximumVerticalVelocity;
                break;
            case PitchDirection.Up:
                targetVerticalVelocity = MaximumVerticalVelocity;
                break;
        }
        // Example: at vertical speed 0, with Up held and a 0.02 s step, speed becomes min(0 + 2 *
        // 0.02, 3.5) = 0.04.
        if (targetVerticalVelocity > m_localSpeed.y) {
            m_localSpeed.y = Mathf.Min(m_localSpeed.y + VerticalAcceleration * Time.fixedDeltaTime, targetVerticalVelocity);
        }
        else if (targetVerticalVelocity < m_localSpeed.y) {
            m_localSpeed.y = Mathf.Max(m_localSpeed.y - VerticalAcceleration * Time.fixedDeltaTime, targetVerticalVelocity);
        }


        float targetForwardVelocity = 0;
        switch (Control.AccelerationDirection) {
            case AccelerationDirection.Backward:
                targetForwardVelocity = -MaximumForwardVelocity;
                break;
            case AccelerationDirection.Forward:
                targetForwardVelocity = MaximumForwardVelocity;
                break;
        }
        if (targetForwardVelocity > m_localSpeed.z) {
            m_localSpeed.z = Mathf.Min(m_localSpeed.z + ForwardAcceleration * Time.fixedDeltaTime, targetForwardVelocity);
        }
        else if (targetForwardVelocity < m_localSpeed.z) {
            m_localSpeed.z = Mathf.Max(m_localSpeed.z - ForwardAcceleration * Time.fixedDeltaTime, targetForwardVelocity);
        }


        // The yaw rate feeds rigidbody.angularVelocity, which is in radians per second, so the cap
        // of 0.8 is about 46 degrees per second.
        float targetRotationalVelocity = 0;
        switch (Control.YawDirection) {
            case YawDirection.Left:
                targetRotationalVelocity = -MaximumRotationalVelocity;
                break;
            case YawDirection.Right:
                targetRotationalVelocity = MaximumRotationalVelocity;
                break;
        }
        if (targetRotationalVelocity > m_rotationalVelocity) {
            m_rotationalVelocity = Mathf.Min(m_rotationalVelocity + RotationalAcceleration * Time.fixedDeltaTime, targetRotationalVelocity);
        }
        else if (targetRotationalVelocity < m_rotationalVelocity) {
            m_rotationalVelocity = Mathf.Max(m_rotationalVelocity - RotationalAcceleration * Time.fixedDeltaTime, targetRotationalVelocity);
        }


        float targetStrafeVelocity = 0;
        switch (Control.StrafeDirection) {
            case StrafeDirection.Left:
                targetStrafeVelocity = -MaximumStrafeVelocity;
                break;
            case StrafeDirection.Right:
                targetStrafeVelocity = MaximumStrafeVelocity;
                break;
        }
        if (targetStrafeVelocity > m_localSpeed.x) {
            m_localSpeed.x = Mathf.Min(m_localSpeed.x + StrafeAcceleration * Time.fixedDeltaTime, targetStrafeVelocity);
        }
        else if (targetStrafeVelocity < m_localSpeed.x) {
            m_localSpeed.x = Mathf.Max(m_localSpeed.x - StrafeAcceleration * Time.fixedDeltaTime, targetStrafeVelocity);
        }

        // Velocities are overwritten on every step instead of having forces added, so the motion
        // tracks m_localSpeed and the stored yaw rate.
        rigidbody.velocity = transform.rotation * m_localSpeed;
        rigidbody.angularVelocity = new Vector3(0, m_rotationalVelocity, 0);

        // Only the first weapon fires, and CanFire decides whether it is ready. The target passed
        // in stays null until targeting has locked.
        if (Control.FirePressed) {
            var weapon = m_weapons[0];
            if (weapon.CanFire) {
                weapon.Fire(gameObject, m_team, m_targeting.LockedTarget);
            }
        }
	}

    IEnumerator AiRoutine () {
        // This loop runs only for non-player subs, since only the AI branch of Start starts it.
        while (gameObject != null) {
            m_aiZoneDebugColor = Color.clear;

            // A target that has moved more than 50 units away is dropped.
            if (m_aiTarget != null) {
                var distanceToTargetSquared = (m_aiTarget.transform.position - transform.position).sqrMagnitude;
                if (distanceToTargetSquared > AiLoseTargetDistanceSquared) {
                    m_aiTarget = null;
                }
            }

            // The next choice is the target currently picked by this sub's targeting trigger.
            if (m_aiTarget == null && m_targeting.Target != null) {
                m_aiTarget = m_targeting.Target.GetComponent<Submarine>();
            }

            // Failing that, the AI chases the player only when the player is outside the zone's
            // box. A player below the zone centre is first raised to the centre's height, so being
            // low alone does not trigger the chase.
            if (m_aiTarget == null && s_playerSubmarine != null) {
                var playerPosition = s_playerSubmarine.transform.position;
                if (playerPosition.y < PlayZone.Instance.transform.position.y) {
                    playerPosition.y = PlayZone.Instance.transform.position.y;
                }
                if (!PlayZone.Instance.collider.bounds.Contains(playerPosition)) {
                    m_aiTarget = s_playerSubmarine;
                }
            }

            // These are the sub's local axes in world space. The four angles from 0 to 180 degrees
            // between them and the target drive every steering choice below.
            var myLeft = transform.rotation * Vector3.left;
            var myRight = -myLeft;
            var myForward = transform.rotation * Vector3.forward;
            var myBack = -myForward;

            var toTarget = m_aiTarget != null ? m_aiTarget.transform.position - transform.position : m_aiWanderTarget - transform.position;
            float toTargetLeftAngle = Vector3.Angle(toTarget, myLeft);
            float toTargetRightAngle = Vector3.Angle(toTarget, myRight);
            float toTargetForwardAngle = Vector3.Angle(toTarget, myForward);
            float toTargetBackAngle = Vector3.Angle(toTarget, myBack);

            // Sets the default steering, which the target branch below may then override.
            AiSteerToPoint(toTarget, toTargetLeftAngle, toTargetRightAngle, toTargetForwardAngle, toTargetBackAngle);

            if (m_aiTarget != null) {
                var desiredEncounterDistance = 20f;
                var desiredEncounterDistanceSquared = desiredEncounterDistance * desiredEncounterDistance;
                var distanceToTargetSquared = (m_aiTarget.transform.position - transform.position).sqrMagnitude;
                var margin = 15f;
                var marginSquared = margin * margin;

                // The target is behind the sub, so it keeps driving forward. Within 15 units,
                // unless the target is within 15 degrees of dead astern, it yaws away from the
                // side the target is on.
                if (toTargetForwardAngle > toTargetBackAngle) {
                    m_aiZoneDebugColor = Color.white;
                    Control.AccelerationDirection = AccelerationDirection.Forward;
                    if (distanceToTargetSquared < marginSquared) {
                        m_aiZoneDebugColor = Color.green;
                        if (toTargetBackAngle > 15) {
                            if (toTargetLeftAngle < toTargetRightAngle) {
                                m_aiZoneDebugColor = Color.yellow;
                                Control.YawDirection = YawDirection.Right;
                            }
                            else {
                                m_aiZoneDebugColor = Color.red;
                                Control.YawDirection = YawDirection.Left;
                            }
                        }
                    }
                }
                else {
                    // The target is ahead. If the target lies closer to a side than to straight
                    // ahead, the sub keeps moving to bring it round; otherwise it tries to hold
                    // about 20 units. Example: at 30 units, |900 - 400| = 500 is more than 225 and
                    // 900 is more than 400, so it moves forward. At 22 units, |484 - 400| = 84 is
                    // less than 225, so it stops.
                    if (toTargetLeftAngle < toTargetForwardAngle || toTargetRightAngle < toTargetForwardAngle) {
                        Control.AccelerationDirection = AccelerationDirection.Forward;
                    }
                    else {
                        if (Mathf.Abs(distanceToTargetSquared - desiredEncounterDistanceSquared) < marginSquared) {
                            Control.AccelerationDirection = AccelerationDirection.None;
                        }
                        else {
                            if (distanceToTargetSquared < desiredEncounterDistanceSquared) {
                                Control.AccelerationDirection = AccelerationDirection.Backward;
                            }
                            else {
                                Control.AccelerationDirection = AccelerationDirection.Forward;
                            }
                        }
                    }
                }
                // While stopped, not turning and firing, the sub strafes left for 5 seconds and
                // then right for 5, on a 10-second cycle of game time.
                if (Control.FirePressed && Control.AccelerationDirection == AccelerationDirection.None && Control.YawDirection == YawDirection.None) {
                    Control.StrafeDirection = (Time.time % 10 < 5) ? StrafeDirection.Left : StrafeDirection.Right;
                }
            }
            else {
                // While wandering, once the sub is within 10 units of its wander point (100
                // squared), it picks a new clear point 20 to 50 units away.
                if (toTarget.sqrMagnitude < 100) {
                    m_aiWanderTarget = PlayZone.Instance.GetClearPoint(transform.position, 20, AiLoseTargetDistance, 10);
                }
                // With no target the sub never fires, overriding what AiSteerToPoint chose.
                Control.FirePressed = false;
            }

            // Control values persist between runs, so FixedUpdate keeps applying the last decision
            // until the next one.
            yield return new WaitForSeconds(AiInterval + UnityEngine.Random.Range(0, AiInterval));
        }

        m_aiZoneDebugColor = Color.clear;
    }

    void AiSteerToPoint (Vector3 toTarget, float toTargetLeftAngle, float toTargetRightAngle, float toTargetForwardAngle, float toTargetBackAngle) {
        // Turning stops within 10 degrees. It also stops within 25 degrees when the yaw rate is
        // already above half its maximum, because that rate then decays at 0.6 per second and the
        // sub keeps turning meanwhile.
        if (toTargetForwardAngle < 10) {
            Control.YawDirection = YawDirection.None;
        }
        else if (Mathf.Abs(m_rotationalVelocity) > MaximumRotationalVelocity/2 && toTargetForwardAngle < 25) {
            Control.YawDirection = YawDirection.None;
        }
        else if (toTargetLeftAngle < toTargetRightAngle) {
            Control.YawDirection = YawDirection.Left;
        }
        else {
            Control.YawDirection = YawDirection.Right;
        }

        // A 2-unit band around the target's height keeps pitch at None for small height
        // differences.
        if (Mathf.Abs(toTarget.y) < 2) {
            Control.PitchDirection = PitchDirection.None;
        }
        else if (toTarget.y < 0) {
            Control.PitchDirection = PitchDirection.Down;
        }
        else {
            Control.PitchDirection = PitchDirection.Up;
        }

        Control.StrafeDirection = StrafeDirection.None;

        // The sub fires once targeting has locked, or when the point is within 35 degrees of
        // straight ahead and within 4 units of height.
        Control.FirePressed = m_targeting.LockedOn || (toTargetForwardAngle < 35 && Mathf.Abs(toTarget.y) < 4);

        Control.AccelerationDirection = AccelerationDirection.Forward;
    }

    /// <summary>
    /// Called by ProximitySensor. Player subs ignore it and an AI that already has a target keeps
    /// it; otherwise a projectile from another team whose shooter is a Submarine makes that shooter
    /// the target.
    /// </summary>
    public void NotifyProjectile (Projectile projectile) {
        if (m_isPlayer) { return; }
        if (m_aiTarget != null) { return; }
        if (projectile.Team != m_team && projectile.Source != null) {
            var source = projectile.Source.GetComponent<Submarine>();
            if (source != null) {
                m_aiTarget = source;
            }
        }
    }

    private void HandleSubmarineDestroyed (Submarine submarine) {
        // This is the static destroyed-event handler, so an AI drops a target once that target is
        // destroyed.
        if (m_aiTarget == submarine) {
            m_aiTarget = null;
        }
    }

    /// <summary>
    /// Set by each player sub's Start, so it holds the most recently started one. AI subs read it
    /// to chase a player who leaves the zone.
    /// </summary>
    private static Submarine s_playerSubmarine = null;

    /// <summary>
    /// Editor debug drawing for AI subs: a magenta line to the target or a sphere at the wander
    /// point, plus a small sphere tinted by the last AI branch.
    /// </summary>
    void OnDrawGizmos () {
        if (!m_isPlayer) {
            Gizmos.color = Color.magenta;
            if (m_aiTarget != null) {
                Gizmos.DrawLine(transform.position, m_aiTarget.transform.position);
            }
            else {
                Gizmos.DrawSphere(m_aiWanderTarget, 1.0f);
            }

            Gizmos.color = m_aiZoneDebugColor;
            Gizmos.DrawWireSphere(transform.position, 1.0f);
        }
    }
}
