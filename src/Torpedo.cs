/*
 * A homing projectile that counts down its lifetime on each physics step, speeds up to a cap,
 * turns toward Target at a limited rate and moves forward. It explodes when time runs out or when
 * a trigger contact comes from a rigidbody outside Source. Explode runs only once: it detaches the
 * trail particles, spawns an effect and plays a sound. Damage goes to the hit object's root Health
 * unless that root is a same-team Submarine.
 */
using UnityEngine;

public class Torpedo : Projectile {

    public const float DamageAmount = 1;
    public const float Acceleration = 10;
    public const float MaxSpeed = 25;
    public const float InitialSpeed = 10;
    public const float TurnSpeed = 21;
    public const float Lifetime = 5;

    private float m_speed;
    private float m_timeLeft;
    /// <summary>
    /// Set by the first Explode, so later timeouts and trigger contacts do nothing.
    /// </summary>
    private bool m_exploded;
    private ParticleSystem m_particles;

    public ParticleSystem m_explosionParticles;
    public AudioClip m_whoosh;
    public AudioClip m_boom;

    private AudioSource m_audioSource;

    private void Awake() {
        m_particles = GetComponentInChildren<ParticleSystem>();
        m_audioSource = GetComponentInChildren<AudioSource>();
    }

    private void Start() {
        m_speed = InitialSpeed;
        m_timeLeft = Lifetime;
        m_audioSource.PlayOneShot(m_whoosh, .7f);
    }

    private void Explode() {
        if (m_exploded) {
            return;
        }
        m_exploded = true;
        if (m_particles != null) {
            // Unparenting keeps the trail's emitted particles alive after the torpedo is
            // destroyed; they are removed Lifetime seconds later.
            m_particles.transform.parent = null;
            m_particles.Stop();
            Destroy(m_particles.gameObject, Lifetime);
        }

        // Destroy takes effect at the end of the frame, so the explosion spawn and sound below
        // still run; the sound plays at a point of its own, so it outlives the torpedo.
        Destroy(this.gameObject);

        if (m_explosionParticles != null) {
            var ps = (ParticleSystem) Instantiate(m_explosionParticles, transform.position, transform.rotation);
            Destroy(ps.gameObject, Lifetime);
        }

        AudioSource.PlayClipAtPoint(m_boom, transform.position);
    }

    private void FixedUpdate() {
        m_timeLeft -= Time.fixedDeltaTime;
        if (m_timeLeft <= 0) {
            Explode();
            return;
        }

        // Speed starts at 10 and gains 10 per second, so it reaches the cap of 25 after 1.5 s of
        // the 5 s lifetime.
        m_speed = Mathf.Min(m_speed + Acceleration * Time.fixedDeltaTime, MaxSpeed);
        
        if (Target != null) {
            // RotateTowards limits the turn to 21 degrees per second, so a target behind the
            // torpedo may be missed.
            this.transform.rotation = Quaternion.RotateTowards(
                this.transform.rotation,
                Quaternion.LookRotation(Target.transform.position - this.transform.position, Vector3.up),
                TurnSpeed * Time.fixedDeltaTime);
        }

        this.transform.position += this.transform.rotation * Vector3.forward * m_speed * Time.fixedDeltaTime;
    }

    private void OnTriggerEnter(Collider other) {
        // Contacts whose collider has no attached rigidbody are ignored.
        if (other.rigidbody == null) {
            return;
        }
        // Comparing root objects ignores contacts with any child collider of the firing object.
        var parent = other.GetUltimateParent();
        if (parent == Source) {
            return;
        }

        if (m_exploded) {
            return;
        }
        // The torpedo explodes on a same-team submarine too; only the damage is skipped.
        Explode();

        var sub = parent.GetComponent<Submarine>();
        if (sub != null && sub.m_team == Team) {
            return;
        }

        var health = parent.GetComponent<Health>();
        if (health != null) {
            health.DealDamage(DamageAmount);
        }
    }
}
