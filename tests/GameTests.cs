using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test loads the example's scene, holds keys and runs frames through the stand-in's loop.
/// </summary>
public class GameTests {
    /// <summary>
    /// xUnit builds a new instance for each test, so Scene.Load runs once before every test.
    /// </summary>
    public GameTests () {
        Scene.Load();
    }

    static float Dot (Vector3 a, Vector3 b) {
        return a.x * b.x + a.y * b.y + a.z * b.z;
    }

    /// <summary>
    /// The squared distance must be under 1e-6, so the two points lie within 0.001 units of each
    /// other.
    /// </summary>
    static bool Near (Vector3 a, Vector3 b) {
        return (a - b).sqrMagnitude < 1e-6f;
    }

    static Drawing[] Drawn (string kind) {
        return Engine.Drawn.Where(drawing => drawing.kind == kind).ToArray();
    }

    static ParticleSystem[] Explosions () {
        return Engine.InPlay<ParticleSystem>().Where(particles => particles.gameObject.name == "Explosion(Clone)").ToArray();
    }

    [Fact]
    public void HeldKeysDriveThePlayer () {
        var player = Scene.Player;
        Engine.Hold("w");
        Engine.Run(3);
        // After three seconds of holding w, the player has passed z 10, and its forward velocity
        // is 6 to three decimals.
        Assert.True(player.transform.position.z > 10);
        Assert.Equal(6, player.rigidbody.velocity.z, 3);

        // Together the three keys must turn the nose toward negative x, give upward velocity and
        // push the sub along its own left.
        Engine.Hold("a", "up", "left");
        Engine.Run(1);
        Assert.True((player.transform.rotation * Vector3.forward).x < -0.2f);
        Assert.True(player.rigidbody.velocity.y > 0);
        Assert.True(Dot(player.rigidbody.velocity, player.transform.rotation * Vector3.left) > 0.5f);
    }

    [Fact]
    public void SpaceFiresFromEachFiringPointInTurnAfterTheCooldown () {
        var player = Scene.Player;
        var points = player.GetComponentsInChildren<FiringPoint>();
        var targeting = player.GetComponentInChildren<Targeting>();
        var shots = new List<Torpedo>();
        var times = new List<float>();
        var positions = new List<Vector3>();
        var lockedTargets = new List<Targetable>();
        Engine.Hold("space");
        // The loop steps one frame at a time, so each new torpedo is recorded in the frame it
        // appears. Except(shots) skips torpedoes already seen. With a 1.5 second cooldown, shots
        // come at about 0, 1.5 and 3.0 seconds. Stopping at 3.1 catches the third shot but not a
        // fourth at 4.5.
        while (Time.time < 3.1f) {
            Engine.Frame();
            foreach (var torpedo in Engine.InPlay<Torpedo>().Where(torpedo => torpedo.Source == player.gameObject).Except(shots)) {
                shots.Add(torpedo);
                times.Add(Time.time);
                positions.Add(torpedo.transform.position);
                lockedTargets.Add(targeting.LockedTarget);
            }
        }
        Assert.Equal(3, shots.Count);
        Assert.Equal(1.5f, times[1] - times[0], 2);
        Assert.Equal(1.5f, times[2] - times[1], 2);
        // The launch positions alternate between firing points: 0, then 1, then 0 again.
        Assert.True(Near(points[0].transform.position, positions[0]));
        Assert.True(Near(points[1].transform.position, positions[1]));
        Assert.True(Near(points[0].transform.position, positions[2]));
        Assert.All(shots, torpedo => Assert.Equal(Team.Player, torpedo.Team));
        // The first shot leaves before any lock, so it has no locked target. By the third shot a
        // lock exists, and that torpedo is aimed at the locked target.
        Assert.Null(lockedTargets[0]);
        Assert.NotNull(lockedTargets[2]);
        Assert.Same(lockedTargets[2], shots[2].Target);
    }

    [Fact]
    public void ATorpedoTakesOneHealthFromAnEnemyAndNoneFromItsOwnTeam () {
        // A hold of 0.04 seconds fires one torpedo. The two seconds after release give it time to
        // hit, which takes the first enemy from 3 health to 2.
        Engine.Hold("space");
        Engine.Run(0.04f);
        Engine.Hold();
        Engine.Run(2);
        Assert.Equal(2, Scene.Enemies[0].GetComponent<Health>().HealthLeft);

        // The scene is reloaded, and the enemy is moved to the player's team. The torpedo still
        // goes off with a boom and is removed, but the enemy keeps all 3 health.
        Scene.Load();
        Engine.Frame();
        Scene.Enemies[0].m_team = Team.Player;
        Engine.Hold("space");
        Engine.Run(0.04f);
        Engine.Hold();
        Engine.Run(2);
        Assert.Contains("boom", Engine.Sounds);
        Assert.DoesNotContain(Engine.InPlay<Torpedo>(), torpedo => torpedo.Source == Scene.Player.gameObject);
        Assert.Equal(3, Scene.Enemies[0].GetComponent<Health>().HealthLeft);
    }

    [Fact]
    public void ASubmarineWithoutHealthIsGoneAndDropped () {
        // One second of running makes the AI lines drawn, so their absence can be checked after
        // the player dies.
        Engine.Run(1);
        Assert.NotEmpty(Drawn("line"));
        var camera = Camera.main;
        var player = Scene.Player;
        // Three damage clears the player's health. One frame later, the player is destroyed and
        // one explosion is in play. The camera survives with no parent.
        player.GetComponent<Health>().DealDamage(3);
        Engine.Frame();
        Assert.True(Scene.Player == null);
        var explosion = Explosions().Single();
        Assert.True(camera != null && camera.transform.parent == null);
        Engine.Frame();
        Assert.Empty(Drawn("line"));
        var handler = Engine.InPlay<InputHandler>().Single();
        // These reflection reads check that the dead submarine is gone from InputHandler's private
        // list and from the static OnSubmarineDestroyed delegate.
        var handled = (List<Submarine>)typeof(InputHandler).GetField("m_submarines", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(handler);
        Assert.Empty(handled);
        var listeners = (System.Delegate)typeof(Submarine).GetField("OnSubmarineDestroyed", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        Assert.DoesNotContain(listeners.GetInvocationList(), listener => ReferenceEquals(listener.Target, player));
        // Ten seconds on, the explosion object has been destroyed as well.
        Engine.Run(10);
        Assert.True(explosion.gameObject == null);
    }

    [Fact]
    public void APlayerComesBackAfterSevenSecondsWithTheKeysAndANewCamera () {
        Engine.Frame();
        var oldCamera = Camera.main;
        Scene.Player.GetComponent<Health>().DealDamage(3);
        // Checks at 6.9 and 7.1 seconds bracket the seven-second respawn.
        Engine.Run(6.9f);
        Assert.DoesNotContain(Engine.InPlay<Submarine>(), submarine => submarine.m_isPlayer);
        Engine.Run(0.2f);
        var player = Engine.InPlay<Submarine>().Single(submarine => submarine.m_isPlayer);
        Assert.Equal(Team.Player, player.m_team);
        // The new player must be more than 40 units from every other submarine.
        Assert.All(Engine.InPlay<Submarine>().Where(submarine => submarine != player),
            submarine => Assert.True((submarine.transform.position - player.transform.position).sqrMagnitude > 40 * 40));
        // The old camera is destroyed, and Camera.main is now a child of the new player's
        // CameraPosition. Holding w must then move the new player over 1 unit forward.
        Assert.True(oldCamera == null);
        Assert.Same(player.GetComponentInChildren<CameraPosition>().transform, Camera.main.transform.parent);
        var start = player.transform.position;
        Engine.Hold("w");
        Engine.Run(1);
        Assert.True(Dot(player.transform.position - start, player.transform.rotation * Vector3.forward) > 1);
    }

    [Fact]
    public void AnEnemyInRangeIsTargetedThenLockedWithBeepsAndAReticle () {
        var targeting = Scene.Player.GetComponentInChildren<Targeting>();
        // In the first frame, the first enemy becomes the target, with no lock yet. This plays
        // exactly one sound, "beep beep".
        Engine.Frame();
        Assert.Same(Scene.Enemies[0].GetComponent<Targetable>(), targeting.Target);
        Assert.False(targeting.LockedOn);
        Assert.Equal(new[] { "beep beep" }, Engine.Sounds);

        // Between these two samples, the locking reticle shrinks and turns. Over the next 15
        // frames it must be both shown and hidden, so it blinks.
        Engine.Run(0.48f);
        var early = Drawn("texture").Single();
        Engine.Run(1);
        var late = Drawn("texture").Single();
        Assert.Equal("locking reticle", late.text);
        Assert.True(late.rect.width < early.rect.width);
        Assert.NotEqual(early.rotation, late.rotation);
        var shown = new List<bool>();
        for (var i = 0; i < 15; ++i) {
            Engine.Frame();
            shown.Add(Drawn("texture").Length == 1);
        }
        Assert.Contains(true, shown);
        Assert.Contains(false, shown);

        // Half a second more completes the lock and adds a single "beep". The locked reticle's
        // width is the screen width times ReticleSizeFromScreenWidth, which is 1024 times that
        // constant here.
        Engine.Run(0.5f);
        Assert.True(targeting.LockedOn);
        Assert.Equal(new[] { "beep beep", "beep" }, Engine.Sounds.Where(sound => sound.StartsWith("beep")));
        var locked = Drawn("texture").Single();
        Assert.Equal("locked reticle", locked.text);
        Assert.Equal(Screen.width * Targeting.ReticleSizeFromScreenWidth, locked.rect.width, 3);
    }

    [Fact]
    public void TargetingKeepsItsTargetWhileItStaysInRange () {
        var targeting = Scene.Player.GetComponentInChildren<Targeting>();
        Engine.Frame();
        // Moving the second enemy to z 10 does not take the target from the first. The target
        // switches only once the first enemy is sent to z -90.
        Scene.Enemies[1].transform.position = new Vector3(0, 0, 10);
        Engine.Frame();
        Assert.Same(Scene.Enemies[0].GetComponent<Targetable>(), targeting.Target);
        Scene.Enemies[0].transform.position = new Vector3(0, 0, -90);
        Engine.Frame();
        Assert.Same(Scene.Enemies[1].GetComponent<Targetable>(), targeting.Target);
    }

    [Fact]
    public void AnEnemyChasesTheSourceOfATorpedoPassingItUntilItIsFarOff () {
        var enemy = Scene.Enemies[0];
        // The first enemy is placed at z 45 facing positive x, and the second is moved to (80, 0,
        // 80), away from the shot. One torpedo is fired, and `before` records the angle between
        // the enemy's nose and the player.
        enemy.transform.position = new Vector3(0, 0, 45);
        enemy.transform.rotation = Quaternion.LookRotation(new Vector3(1, 0, 0), Vector3.up);
        Scene.Enemies[1].transform.position = new Vector3(80, 0, 80);
        Engine.Hold("space");
        Engine.Run(0.04f);
        Engine.Hold();
        Engine.Run(2);
        var before = Vector3.Angle(enemy.transform.rotation * Vector3.forward, Scene.Player.transform.position - enemy.transform.position);
        // A second later, the enemy draws a line to the player and has turned toward it, so the
        // angle is smaller.
        Engine.Run(1);
        var chase = Drawn("line").Single(line => Near(line.from, enemy.transform.position));
        Assert.True(Near(Scene.Player.transform.position, chase.to));
        Assert.True(Vector3.Angle(enemy.transform.rotation * Vector3.forward, Scene.Player.transform.position - enemy.transform.position) < before);

        // Moving the player 60 units behind the enemy ends the chase within 1.1 seconds: no line
        // is drawn from the enemy any more.
        Scene.Player.transform.position = enemy.transform.position + new Vector3(0, 0, -60);
        Engine.Run(1.1f);
        Assert.DoesNotContain(Drawn("line"), line => Near(line.from, enemy.transform.position));
    }

    [Fact]
    public void SubtitlesFadeEscapeTogglesFullscreenAndQuitLeavesNoExplosions () {
        // At 1.26 seconds, the "De Profundis" subtitle is half faded, with alpha 0.5 to one
        // decimal. By about 5 seconds no label is drawn.
        Engine.Run(1.26f);
        var subtitle = Drawn("label").Single();
        Assert.StartsWith("De Profundis", subtitle.text);
        Assert.Equal(0.5f, subtitle.color.a, 1);
        Engine.Run(3.76f);
        Assert.Empty(Drawn("label"));

        Engine.Hold("escape");
        Engine.Frame();
        Assert.True(Screen.fullScreen);
        Assert.False(Screen.showCursor);
        // Escape is released for a frame between presses, so the second press counts as a new
        // key-down and toggles back.
        Engine.Hold();
        Engine.Frame();
        Engine.Hold("escape");
        Engine.Frame();
        Assert.False(Screen.fullScreen);
        Assert.True(Screen.showCursor);

        // After quitting and eight more seconds, no submarine or explosion is left in play.
        Engine.Quit();
        Engine.Run(8);
        Assert.Empty(Engine.InPlay<Submarine>());
        Assert.Empty(Explosions());
    }

    [Fact]
    public void ThePlayerCameraFollowsThePlayerFocusedOnIt () {
        // The camera sits at the player's CameraPosition, and its depth of field focuses on the
        // player. After a second of holding w and a, it is still at that spot and faces the same
        // way as the player.
        Engine.Frame();
        var cameraPosition = Scene.Player.GetComponentInChildren<CameraPosition>().transform;
        Assert.True(Near(cameraPosition.position, Camera.main.transform.position));
        Assert.Same(Scene.Player.transform, Camera.main.GetComponent<DepthOfFieldScatter>().focalTransform);
        Engine.Hold("w", "a");
        Engine.Run(1);
        Assert.True(Near(cameraPosition.position, Camera.main.transform.position));
        Assert.True(Near(Scene.Player.transform.rotation * Vector3.forward, Camera.main.transform.rotation * Vector3.forward));
    }

    [Fact]
    public void SineMoveSwingsTwentyUnitsEitherWayOverThirtySeconds () {
        // The swinging object starts at x 20. Fifteen seconds, half of the thirty-second period,
        // carries it to x -20.
        Engine.Frame();
        Assert.Equal(20, Scene.Swinger.transform.position.x, 3);
        Engine.Run(15);
        Assert.Equal(-20, Scene.Swinger.transform.position.x, 3);
    }

    [Fact]
    public void AClearPointLiesBetweenTheRadiiInsideTheZoneElseAtItsCentre () {
        Engine.Frame();
        var zone = PlayZone.Instance;
        var from = new Vector3(-60, 0, -60);
        // With arguments 5, 20 and 5, the point lies 5 to 20 units from `from`, inside the zone's
        // bounds and more than 5 units from every submarine. With 500 as the last argument, no
        // such point is found, and the call gives the zone's own position.
        var point = zone.GetClearPoint(from, 5, 20, 5);
        var distance = (point - from).sqrMagnitude;
        Assert.InRange(distance, 5 * 5, 20 * 20);
        Assert.True(zone.collider.bounds.Contains(point));
        Assert.All(Engine.InPlay<Submarine>(), submarine => Assert.True((submarine.transform.position - point).sqrMagnitude > 5 * 5));
        Assert.Equal(zone.transform.position, zone.GetClearPoint(from, 5, 20, 500));
    }

    [Fact]
    public void AnAiSubmarineDrawsALineToItsTarget () {
        // After a second, the first enemy draws a magenta line from itself to the player.
        Engine.Run(1);
        var enemy = Scene.Enemies[0];
        var line = Drawn("line").Single(drawing => Near(drawing.from, enemy.transform.position));
        Assert.True(Near(Scene.Player.transform.position, line.to));
        Assert.Equal(Color.magenta, line.color);
    }

    [Fact]
    public void ArgMaxGivesTheFirstLargestValueAboveZero () {
        // An empty sequence gives null, and so do values that are all zero, since a result must be
        // above zero. For the tie between "bb" and "cc", the first one, "bb", wins.
        Assert.Null(new string[0].ArgMax(text => text.Length));
        Assert.Null(new[] { "", "" }.ArgMax(text => text.Length));
        Assert.Equal("bb", new[] { "a", "bb", "cc" }.ArgMax(text => text.Length));
    }
}
