using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds what Unity would load: the prefabs, kept out of play, and the scene made of copies.
/// </summary>
public static class Scene {
    public static Submarine Player;
    public static Submarine[] Enemies;
    public static SineMove Swinger;

    public static void Load () {
        Engine.NewScene();
        // Statics start afresh, as when Unity enters play.
        HUD.ApplicationHasQuit = false;

        // Submarines and torpedoes share this one explosion prefab.
        var explosion = Engine.Prefab("Explosion").AddComponent<ParticleSystem>();

        var torpedoObject = Engine.Prefab("Torpedo");
        var torpedo = torpedoObject.AddComponent<Torpedo>();
        torpedo.m_explosionParticles = explosion;
        torpedo.m_whoosh = new AudioClip { name = "whoosh" };
        torpedo.m_boom = new AudioClip { name = "boom" };
        Trigger(torpedoObject, 0.5f);
        torpedoObject.AddComponent<AudioSource>();
        Child(torpedoObject, "Trail", Vector3.zero).AddComponent<ParticleSystem>();

        var cameraObject = Engine.Prefab("Camera");
        var camera = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<DepthOfFieldScatter>();

        var submarineObject = Engine.Prefab("Submarine");
        var submarine = submarineObject.AddComponent<Submarine>();
        // The torpedo belongs to another prefab, so it is not in the copied hierarchy. The copied
        // list in every spawned submarine therefore still points at this prefab torpedo.
        submarine.m_weapons = new List<Weapon> { new Weapon { m_projectile = torpedo } };
        submarine.m_explosion = explosion;
        submarineObject.AddComponent<Health>().m_maxHealth = 3;
        submarineObject.AddComponent<Targetable>();
        submarineObject.AddComponent<Rigidbody>();
        submarineObject.AddComponent<SphereCollider>().radius = 2;
        // The camera is outside the submarine's hierarchy, so every spawned submarine refers to
        // the same prefab camera.
        Child(submarineObject, "CameraPosition", new Vector3(0, 3, -10)).AddComponent<CameraPosition>().m_camera = camera;
        // The two firing points mirror each other at x = ±1.5, three units ahead. The tests expect
        // shots to alternate in this order.
        Child(submarineObject, "FiringPoint", new Vector3(-1.5f, 0, 3)).AddComponent<FiringPoint>();
        Child(submarineObject, "FiringPoint", new Vector3(1.5f, 0, 3)).AddComponent<FiringPoint>();
        var targetingObject = Child(submarineObject, "Targeting", Vector3.zero);
        var targeting = targetingObject.AddComponent<Targeting>();
        targeting.m_lockingReticle = new Texture2D { name = "locking reticle" };
        targeting.m_lockedReticle = new Texture2D { name = "locked reticle" };
        targeting.m_BeepBeep = new AudioClip { name = "beep beep" };
        targeting.m_Beep = new AudioClip { name = "beep" };
        // Enemy 1 at distance 20 and Enemy 2 at about 32.6 (√(6² + 32²)) both lie inside this
        // 40-unit sphere from the start.
        Trigger(targetingObject, 40);
        targetingObject.AddComponent<AudioSource>();
        var sensorObject = Child(submarineObject, "ProximitySensor", Vector3.zero);
        sensorObject.AddComponent<ProximitySensor>();
        Trigger(sensorObject, 10);

        var zone = new GameObject("PlayZone");
        var bounds = zone.AddComponent<BoxCollider>();
        bounds.isTrigger = true;
        // Centred at the origin, the zone reaches 100 units either way in x and z, and 50 in y.
        bounds.size = new Vector3(200, 100, 200);
        zone.AddComponent<PlayZone>().m_submarine = submarine;
        new GameObject("HUD").AddComponent<HUD>().m_style = new GUIStyle();
        Player = Spawn(submarine, "Player", Vector3.zero);
        new GameObject("InputHandler").AddComponent<InputHandler>().m_initialPlayerSubmarine = Player;
        Enemies = new[] { Spawn(submarine, "Enemy 1", new Vector3(0, 0, 20)), Spawn(submarine, "Enemy 2", new Vector3(6, 0, 32)) };
        Swinger = new GameObject("Swinger").AddComponent<SineMove>();
        Swinger.transform.position = new Vector3(0, 20, 60);
    }

    /// <summary>
    /// The position is set after parenting, so it is a world position. Every parent here sits at
    /// the origin unrotated, so it equals the local offset.
    /// </summary>
    static GameObject Child (GameObject parent, string name, Vector3 position) {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        child.transform.position = position;
        return child;
    }

    static void Trigger (GameObject gameObject, float radius) {
        var trigger = gameObject.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        trigger.radius = radius;
    }

    static Submarine Spawn (Submarine prefab, string name, Vector3 position) {
        // Instantiate copies the whole GameObject and returns the copy's Submarine, not the
        // GameObject.
        var submarine = (Submarine)Object.Instantiate(prefab, position, Quaternion.identity);
        submarine.gameObject.name = name;
        return submarine;
    }
}
