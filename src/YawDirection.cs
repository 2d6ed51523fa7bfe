/// <summary>
/// Three-way yaw setting: none, left or right.
/// </summary>
public enum YawDirection {
    None,
    Left,
    Right
}
