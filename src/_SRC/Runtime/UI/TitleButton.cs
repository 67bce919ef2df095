using UnityEngine;
using UnityEngine.UI;

public class TitleButton : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(_OnClick);
    }

    void _OnClick() {
        ArborEventBus.Publish(new EventTitleProceedIntention());
    }
    
}
