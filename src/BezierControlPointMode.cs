/// <summary>
/// Lists three control-point modes, Free, Aligned and Mirrored, with no behaviour attached.
/// </summary>
public enum BezierControlPointMode
{
    Free,
    Aligned,
    Mirrored
}
