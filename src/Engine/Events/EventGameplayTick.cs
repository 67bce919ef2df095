// Event that signals gameplay tick has happened (any time gameplay has proved advancement)
public class EventGameplayTick {}
