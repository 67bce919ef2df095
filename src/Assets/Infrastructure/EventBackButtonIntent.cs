/// <summary>
/// Holds no data; an instance carries nothing beyond its own type.
/// </summary>
public class EventBackButtonIntent {
  public EventBackButtonIntent() {}
}
