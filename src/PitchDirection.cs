/// <summary>
/// Three-way pitch setting: none, up or down.
/// </summary>
public enum PitchDirection {
    None,
    Up,
    Down
}
