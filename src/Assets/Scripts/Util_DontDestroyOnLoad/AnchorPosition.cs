/// <summary>The corner of the frame an AnchorToFrame object keeps its offset from.</summary>
public enum AnchorPosition
{
    TopLeft
}
