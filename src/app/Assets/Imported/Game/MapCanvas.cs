/*
 * Drives the map screen's top buttons: Start finds the buttons and wires the home and lab clicks,
 * and Update slides the top button bar out of view while a dialogue runs and back when it ends.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapCanvas : MonoBehaviour {

    

    Button episode_button;
    Button home_button;
    Button lab_button;

    RectTransform rt_top_buttons;
    

    Vector3 visible_position = Vector3.zero;
    Vector3 hidden_position = new Vector3(0f, 500f, 0f);

    void Start () {
        rt_top_buttons = transform.Find("top_buttons").GetComponent<RectTransform>();

        episode_button = transform.FindDescendentWithName("episode_button").GetComponent<Button>();
        lab_button = transform.FindDescendentWithName("lab_button").GetComponent<Button>();

        lab_button.onClick.AddListener(_OnLabClicked);
        home_button = transform.FindDescendentWithName("home_button").GetComponent<Button>();
        home_button.onClick.AddListener(_OnHomeClicked);



        // All five passes act on the same episode_button: the Selectable is added only on the
        // first pass, while every pass adds another AffChangeEpisode, named "0" to "4".
        for(int i = 0; i < 5; i++)
        {
            if(episode_button.gameObject.GetComponent<Selectable>() == null)
            {
                episode_button.gameObject.AddComponent<Selectable>();
            }

            episode_button.gameObject.GetComponent<Selectable>().spawn_position_relative_to_selectable_object = Vector2.down * 400;

            episode_button.gameObject.AddComponent<AffChangeEpisode>().SetEpisodeName(i.ToString());
           
        }


        

	}

    void _OnHomeClicked()
    {
        ArborEventBus.Publish(new EventBackButtonIntent());

    }

    void _OnLabClicked()
    {
        SystemBase.RequestBase(true);
    }

    void Update () {

        Vector3 new_pos = visible_position;

        if(CharacterStatusCanvas.IsRunningDialogue() == true)
        {
            new_pos = hidden_position;
        }

        // A 0.1 lerp each frame closes a tenth of the remaining gap, so the bar eases toward its
        // target rather than jumping.
        rt_top_buttons.anchoredPosition = Vector3.Lerp(rt_top_buttons.anchoredPosition, new_pos, 0.1f);

    }
}
