/*
 * Draws timed full-screen text captions that fade in and out after the scene starts, and toggles
 * fullscreen and cursor visibility when Escape is pressed. It also keeps a static flag that is set
 * on application quit, which Submarine.OnDestroy reads to tell shutdown apart from in-game
 * destruction.
 */
using UnityEngine;

public class HUD : MonoBehaviour {
    public GUIStyle m_style;
    /// <summary>
    /// Length in seconds of the fade-in at the start of each caption and of the fade-out at its
    /// end.
    /// </summary>
    private const float FadeTime = 0.5f;
    private float m_startTime;

    struct Subtitle {
        public float BeginTime, EndTime;
        public string Text;

        public Subtitle(float beginTime, float endTime, string text) {
            BeginTime = beginTime;
            EndTime = endTime;
            Text = text;
        }
    }

    /// <summary>
    /// Times are in seconds since Start, so each caption shows while that elapsed time falls in its
    /// own window.
    /// </summary>
    private Subtitle[] m_subtitles = new Subtitle[] {
        new Subtitle(1, 5, "De Profundis\nAlex Sample\nLudum Dare 29\nApril 25-27 2014"),
        new Subtitle(6, 10, "WASD\nArrow Keys\nSpacebar"),
    };

    public static bool ApplicationHasQuit = false;
    void OnApplicationQuit () {
        ApplicationHasQuit = true;
    }

    void Start () {
        m_startTime = Time.time;
        // The cursor shows only in windowed mode, the same rule the Escape toggle below applies.
        Screen.showCursor = !Screen.fullScreen;
    }

    void OnGUI () {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            if (Screen.fullScreen) {
                Screen.fullScreen = false;
                Screen.showCursor = true;
            }
            else {
                Screen.fullScreen = true;
                Screen.showCursor = false;
            }
        }
        var t = Time.time - m_startTime;
        foreach (var subtitle in m_subtitles) {
            if (t >= subtitle.BeginTime && t < subtitle.EndTime) {
                var alpha = 1f;
                // Example: a caption from 1 to 5 seen at t = 1.25 gets alpha (1.25 - 1) / 0.5 =
                // 0.5, and seen at t = 4.75 it gets (5 - 4.75) / 0.5 = 0.5.
                if (t < subtitle.BeginTime + FadeTime) {
                    alpha = (t - subtitle.BeginTime) / FadeTime;
                }
                else if (t >= subtitle.EndTime - FadeTime) {
                    alpha = (subtitle.EndTime - t) / FadeTime;
                }
                var c = GUI.color;
                c.a = alpha;
                GUI.color = c;
                GUI.Label(new Rect(0, 0, Screen.width, Screen.height), subtitle.Text, m_style);
            }
        }
    }
}
