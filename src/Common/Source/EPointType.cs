/// <summary>
/// Marks a point as either a sharp corner or a tangent point.
/// </summary>
public enum EPointType
{
    Corner,
    Tangent
}
