using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class NodeVisitedTracker : MonoBehaviour {
    [SerializeField] DialogueRunner dialogueRunner;

    private HashSet<string> _visitedNodes = new HashSet<string>();

    void Start() {
        dialogueRunner.AddFunction("visited", 1, delegate (Yarn.Value[] parameters)
        {
            Yarn.Value nodeNameValue = parameters[0];
            return _visitedNodes.Contains(nodeNameValue.AsString);
        });
    }

    public void NodeComplete(string nodeName) {
        _visitedNodes.Add(nodeName);
    }

    public void NodeStart(string nodeName) {
        // While we're here let's get all the Tags for given Node:
        List<string> tags = new List<string>(dialogueRunner.GetTagsForNode(nodeName));

        // Spit it out to our console window:
        Debug.Log(string.Format("Starting the execution of node {0} with {1} tags.", nodeName, tags.Count));
    }
}
