/// <summary>
/// Two sides; Torpedo withholds damage from submarines on its own team.
/// </summary>
public enum Team {
    Player,
    Enemy
}
