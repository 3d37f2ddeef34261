/// <summary>
/// Names four directions as enum values, from Bottom = 0 to Right = 3.
/// </summary>
public enum AnimationDirection {
    Bottom,
    Top,
    Left,
    Right
}
