using UnityEngine;

public class EventCloudCommitFinished { }
