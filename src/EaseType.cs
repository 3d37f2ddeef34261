/// <summary>
/// Eight easing names, numbered from LinearEasing = 0 to QuadInOutEasing = 7.
/// </summary>
public enum EaseType {
    LinearEasing,
    QuintInEasing,
    QuintOutEasing,
    QuintInOutEasing,
    AppleEasing,
    ElasticOutEasing,
    CubicOutEasing,
    QuadInOutEasing
}
