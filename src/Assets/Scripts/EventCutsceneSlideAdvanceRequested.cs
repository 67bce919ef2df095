/// <summary>
/// Data-less event that CutsceneSlide publishes when its button is clicked.
/// </summary>
public class EventCutsceneSlideAdvanceRequested {
  public EventCutsceneSlideAdvanceRequested(){}
}
