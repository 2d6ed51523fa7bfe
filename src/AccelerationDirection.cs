/// <summary>
/// Three-way acceleration setting: none, forward or backward.
/// </summary>
public enum AccelerationDirection {
    None,
    Forward,
    Backward
}
