/// <summary>
/// Three walk modes, Once, Loop and PingPong; the enum itself carries no behaviour.
/// </summary>
public enum SplineWalkerMode
{
    Once,
    Loop,
    PingPong
}
