public enum AYDeviceType {
    KEYBOARD,
    GAMEPAD
}

public enum PlayerNumber {
    ONE,
    TWO,
    THREE,
    FOUR
}

// The serialized input and position recordings of one session (ArborInput.GetReplayData).
public class ReplayData {
    public string input_data;
    public string position_data;
}
