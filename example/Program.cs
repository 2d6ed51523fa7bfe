using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays the scene from standard input: each line "SECONDS KEY..." holds those keys for that many
/// seconds of game time, then prints what the screen shows. At the end of input the game quits.
/// </summary>
static class Program {
    static void Main () {
        // The invariant culture makes "0.5" parse as half a second and makes every number print
        // with a dot, whatever the machine's locale.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scene.Load();
        string line;
        while ((line = Console.ReadLine()) != null) {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float seconds;
            // Empty lines, unparsable seconds and negative seconds are all reported and skipped,
            // so they hold no keys and run no time.
            if (words.Length == 0 || !float.TryParse(words[0], out seconds) || seconds < 0) {
                Console.Error.WriteLine("skipped, not SECONDS KEY...: " + line);
                continue;
            }
            Engine.Hold(words.Skip(1).ToArray());
            Engine.Run(seconds);
            Report();
        }
        Engine.Quit();
        Console.WriteLine("quit");
        Report();
    }

    static void Report () {
        Console.WriteLine("time {0:0.00}", Time.time);
        foreach (var submarine in Engine.InPlay<Submarine>()) {
            // Atan2(x, z) measures the heading from +z toward +x. A forward of (1, 0, 0) prints 90
            // and (-1, 0, 0) prints -90.
            var forward = submarine.transform.rotation * Vector3.forward;
            Console.WriteLine("  {0}: team {1}, {2}, at {3}, heading {4:0} degrees, health {5}", submarine.gameObject.name, submarine.m_team,
                submarine.m_isPlayer ? "player" : "AI", submarine.transform.position, Math.Atan2(forward.x, forward.z) * 180 / Math.PI,
                submarine.GetComponent<Health>().HealthLeft);
        }
        foreach (var torpedo in Engine.InPlay<Torpedo>()) {
            Console.WriteLine("  torpedo of team {0} at {1}", torpedo.Team, torpedo.transform.position);
        }
        // Instantiate appends "(Clone)" to a copy's name, so only explosions in play are counted
        // and never the prefab.
        Console.WriteLine("  explosions: {0}", Engine.InPlay<ParticleSystem>().Count(particles => particles.gameObject.name == "Explosion(Clone)"));
        Console.WriteLine("  full screen {0}, cursor shown {1}", Screen.fullScreen, Screen.showCursor);
        foreach (var drawing in Engine.Drawn) {
            if (drawing.kind == "label") {
                Console.WriteLine("  label \"{0}\", alpha {1:0.00}", drawing.text.Replace("\n", " / "), drawing.color.a);
            }
            else if (drawing.kind == "texture") {
                // The remainder keeps the angle between -360 and 360 however many turns have
                // accumulated.
                Console.WriteLine("  texture {0}, {1:0} by {2:0} pixels, turned {3:0} degrees", drawing.text, drawing.rect.width, drawing.rect.height, drawing.rotation % 360);
            }
            else {
                Console.WriteLine("  gizmo {0}, colour ({1:0.0}, {2:0.0}, {3:0.0}, {4:0.0}), at {5}{6}", drawing.kind, drawing.color.r, drawing.color.g, drawing.color.b,
                    drawing.color.a, drawing.from, drawing.kind == "line" ? " to " + drawing.to : ", radius " + drawing.radius);
            }
        }
        Console.WriteLine("  sounds: {0}", string.Join(", ", Engine.Sounds));
        // Clearing the sounds makes each report list only what played since the previous report.
        Engine.Sounds.Clear();
    }
}
