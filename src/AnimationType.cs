/// <summary>
/// Lists ten animation targets by name, numbered from Anchor = 0 to Rotation = 9.
/// </summary>
public enum AnimationType {
    Anchor,
    Offset,
    Position,
    Pivot,
    Scale,
    RawImageColor,
    ImageColor,
    TextColor,
    CanvasGroupAlpha,
    Rotation
}
