/*
 * Reads the named input buttons every frame and writes the matching directions into the control
 * state of every player submarine it tracks. The list starts with the scene's player submarine in
 * Awake. After that it follows Submarine's static created and destroyed events, adding new subs
 * flagged as player and removing destroyed ones. Each pair of opposing buttons maps to one
 * direction, and the button checked first wins when both are held.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputHandler : MonoBehaviour {

    public Submarine m_initialPlayerSubmarine;

    /// <summary>
    /// Input.GetButton looks these names up, so they must match button names defined in the
    /// project's input settings.
    /// </summary>
    public const string TurnLeftButton = "Turn Left";
    public const string TurnRightButton = "Turn Right";
    public const string TurnUpButton = "Turn Up";
    public const string TurnDownButton = "Turn Down";
    public const string StrafeLeftButton = "Strafe Left";
    public const string StrafeRightButton = "Strafe Right";
    public const string AccelerateButton = "Accelerate";
    public const string ReverseButton = "Reverse";
    public const string FireButton = "Fire";

    private List<Submarine> m_submarines = new List<Submarine>();

    void Awake () {
        // This runs in Awake, so m_isPlayer is set before the submarine's Start, which uses that
        // flag to choose between camera setup and AI.
        m_submarines.Add(m_initialPlayerSubmarine);
        foreach (var submarine in m_submarines) {
            submarine.m_isPlayer = true;
        }
        // The events are static and outlive this component, so the unsubscription in OnDestroy
        // stops them from calling a handler on a destroyed object.
        Submarine.OnSubmarineCreated += HandleSubmarineCreated;
        Submarine.OnSubmarineDestroyed += HandleSubmarineDestroyed;
    }

    void OnDestroy () {
        Submarine.OnSubmarineCreated -= HandleSubmarineCreated;
        Submarine.OnSubmarineDestroyed -= HandleSubmarineDestroyed;
    }

    void Update () {
        foreach (var submarine in m_submarines) {
            // The submarine's FixedUpdate reads this same control object, so these writes steer it
            // on its next physics step.
            var control = submarine.Control;

            // Left is checked first, so holding both turn keys yaws left. The same precedence
            // applies to forward, up and strafe-left below.
            if (Input.GetButton(TurnLeftButton)) {
                control.YawDirection = YawDirection.Left;
            }
            else if (Input.GetButton(TurnRightButton)) {
                control.YawDirection = YawDirection.Right;
            }
            else {
                control.YawDirection = YawDirection.None;
            }

            if (Input.GetButton(AccelerateButton)) {
                control.AccelerationDirection = AccelerationDirection.Forward;
            }
            else if (Input.GetButton(ReverseButton)) {
                control.AccelerationDirection = AccelerationDirection.Backward;
            }
            else {
                control.AccelerationDirection = AccelerationDirection.None;
            }

            if (Input.GetButton(TurnUpButton)) {
                control.PitchDirection = PitchDirection.Up;
            }
            else if (Input.GetButton(TurnDownButton)) {
                control.PitchDirection = PitchDirection.Down;
            }
            else {
                control.PitchDirection = PitchDirection.None;
            }

            if (Input.GetButton(StrafeLeftButton)) {
                control.StrafeDirection = StrafeDirection.Left;
            }
            else if (Input.GetButton(StrafeRightButton)) {
                control.StrafeDirection = StrafeDirection.Right;
            }
            else {
                control.StrafeDirection = StrafeDirection.None;
            }

            // Fire is stored as a held state, not as a single press, so the submarine tries to
            // fire on each physics step while the button is down.
            control.FirePressed = Input.GetButton(FireButton);
        }
    }

    private void HandleSubmarineCreated(Submarine submarine) {
        // Before raising this event, the respawn callback copies the player flag from the
        // destroyed sub, so a respawned player sub joins this list again.
        if (submarine.m_isPlayer) {
            m_submarines.Add(submarine);
        }
    }

    private void HandleSubmarineDestroyed(Submarine submarine) {
        // For non-player subs that were never added, Remove simply finds nothing.
        m_submarines.Remove(submarine);
    }
}
