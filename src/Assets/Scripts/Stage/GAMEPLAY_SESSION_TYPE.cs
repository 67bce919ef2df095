// The kind of gameplay session a LoadGameplayConfig asks for: a normal run, or a viewer battle that nobody plays.
public enum GAMEPLAY_SESSION_TYPE
{
    NORMAL,
    VIEWER
}
