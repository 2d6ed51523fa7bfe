/// <summary>
/// Three-way strafe setting: none, left or right.
/// </summary>
public enum StrafeDirection {
    None,
    Left,
    Right
}
