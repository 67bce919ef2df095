using UnityEngine;

public class AnchorToFrame : MonoBehaviour
{
    public AnchorPosition anchor;

    private Vector3 initial_offset;

    // Start is called before the first frame update
    void Start()
    {
        initial_offset = DetermineOffset();
    }

    private Vector3 DetermineOffset()
    { 
        switch (anchor)
        {
            case AnchorPosition.TopLeft:
                return transform.position - ArborFrameManager.GetTopLeftCorner();

            default:
                break;
        }
        return Vector3.zero;
    }

    // Update is called once per frame
    void Update()
    {
        transform.position = ArborFrameManager.GetTopLeftCorner() + initial_offset;
    }
}
