/// <summary>
/// Anchor corners for positioning; only the top-left one is defined.
/// </summary>
public enum AnchorPosition
{
    TopLeft
}
