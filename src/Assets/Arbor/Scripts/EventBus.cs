// Editor note:
// This file contains multiple classes for the command bus event system

/// <summary>
///  Raised when a world position is clicked
/// </summary>
public class EventWorldPositionClicked
{
    public UnityEngine.Vector2Int pos;

    public EventWorldPositionClicked( UnityEngine.Vector2Int p )
    {
        this.pos = p;
    }
}

/// <summary>
/// Legacy support for event based clicking
/// </summary>
public class EventPositionClicked
{
    public UnityEngine.Vector2 pos;

    public EventPositionClicked( UnityEngine.Vector2 p )
    {
        this.pos = p;
    }
}

/// <summary>
///  Raised when a walkable (empty) world position is clicked
/// </summary>
public class EventWalkablePositionClicked
{
    public UnityEngine.Vector2Int pos;

    public EventWalkablePositionClicked( UnityEngine.Vector2Int p )
    {
        this.pos = p;
    }
}
