// Stands in for Unity's engine, which can't run here: time, input, screen, GUI, gizmos, camera,
// sound and particles. Nothing is rendered or heard: what is drawn and played is recorded in Engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
    /// <summary>
    /// Time is the frame count times Engine's fixed step, input comes from keys Engine holds, and
    /// GUI, gizmo and sound calls append records to Engine's lists instead of showing or playing
    /// anything.
    /// </summary>
    public static class Time {
        public static float time { get { return Engine.s_frame * Engine.Step; } }
        public static float fixedDeltaTime { get { return Engine.Step; } }
    }

    public enum KeyCode {
        Escape
    }

    /// <summary>
    /// Buttons get their keys from ProjectSettings/InputManager.asset beside the program.
    /// </summary>
    public static class Input {
        static ILookup<string, string> s_buttons;

        public static bool GetButton (string buttonName) {
            if (s_buttons == null) {
                var keys = new List<KeyValuePair<string, string>>();
                string name = null;
                foreach (var line in File.ReadLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "InputManager.asset"))) {
                    var pair = line.Trim(' ', '-').Split(": ");
                    if (pair[0] == "m_Name") {
                        name = pair[1];
                    }
                    else if (pair[0] == "positiveButton") {
                        keys.Add(new KeyValuePair<string, string>(name, pair[1]));
                    }
                }
                s_buttons = keys.ToLookup(key => key.Key, key => key.Value);
            }
            return s_buttons[buttonName].Any(Engine.s_held.Contains);
        }

        public static bool GetKeyDown (KeyCode key) {
            return Engine.s_pressed.Contains(key.ToString().ToLowerInvariant());
        }
    }

    public static class Screen {
        /// <summary>
        /// Fixed at 1024 by 768 in this stub, unlike Unity, which reports the real screen size.
        /// </summary>
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
        public static bool fullScreen { get; set; }
        public static bool showCursor { get; set; }
    }

    public class GUIStyle {
    }

    public static class GUI {
        public static Color color { get; set; }
        public static Matrix4x4 matrix { get; set; }

        public static void Label (Rect position, string text, GUIStyle style) {
            Engine.Drawn.Add(new Drawing { kind = "label", text = text, color = color });
        }

        public static void DrawTexture (Rect position, Texture image) {
            Engine.Drawn.Add(new Drawing { kind = "texture", text = image.name, color = color, rect = position, rotation = matrix.m_rotation });
        }
    }

    public static class GUIUtility {
        /// <summary>
        /// The pivot is ignored here and the angle just added to a stored rotation, unlike Unity,
        /// which rotates GUI.matrix about the pivot.
        /// </summary>
        public static void RotateAroundPivot (float angle, Vector2 pivot) {
            GUI.matrix = new Matrix4x4 { m_rotation = GUI.matrix.m_rotation + angle };
        }
    }

    public static class Gizmos {
        public static Color color { get; set; }

        public static void DrawLine (Vector3 from, Vector3 to) {
            Engine.Drawn.Add(new Drawing { kind = "line", color = color, from = from, to = to });
        }

        public static void DrawSphere (Vector3 center, float radius) {
            Engine.Drawn.Add(new Drawing { kind = "sphere", color = color, from = center, radius = radius });
        }

        public static void DrawWireSphere (Vector3 center, float radius) {
            Engine.Drawn.Add(new Drawing { kind = "wire sphere", color = color, from = center, radius = radius });
        }
    }

    public class WaitForSeconds {
        internal float m_seconds;

        public WaitForSeconds (float seconds) {
            m_seconds = seconds;
        }
    }

    public class Camera : Component {
        /// <summary>
        /// The first camera in play.
        /// </summary>
        public static Camera main { get { return Engine.InPlay<Camera>().FirstOrDefault(); } }

        /// <summary>
        /// Pixels with y up through a 60 degree field of view; z is the distance in front.
        /// </summary>
        public Vector3 WorldToScreenPoint (Vector3 position) {
            var p = transform.rotation.Inverse() * (position - transform.position);
            var focal = Screen.height / 2 / (float)Math.Tan(Math.PI / 6);
            return new Vector3(Screen.width / 2 + p.x / p.z * focal, Screen.height / 2 + p.y / p.z * focal, p.z);
        }
    }

    public class AudioClip : Object {
    }

    public class AudioSource : Component {
        /// <summary>
        /// volumeScale is ignored in this stub, while Unity scales the clip's loudness by it.
        /// </summary>
        public void PlayOneShot (AudioClip clip, float volumeScale = 1) {
            Engine.s_sounding.Add(new KeyValuePair<AudioSource, string>(this, clip.name));
        }

        /// <summary>
        /// Plays from no source in the scene, so nothing destroyed cuts it off.
        /// </summary>
        public static void PlayClipAtPoint (AudioClip clip, Vector3 position) {
            Engine.s_sounding.Add(new KeyValuePair<AudioSource, string>(null, clip.name));
        }
    }

    public class Texture : Object {
    }

    public class Texture2D : Texture {
    }

    public class ParticleSystem : Component {
        /// <summary>
        /// Nothing is rendered, so there is nothing to stop.
        /// </summary>
        public void Stop () {
        }
    }
}
