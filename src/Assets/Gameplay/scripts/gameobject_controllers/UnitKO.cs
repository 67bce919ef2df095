/*
 * Plays a unit's knockout. Launch reads the standard, preko, ko and damage sprites from the
 * aesthetic table and starts Animate once, with progressing blocking repeat launches. Animate
 * shows the first available of the preko, damage or standard sprite; for the player's unit it also
 * removes camera controls and zooms in. It waits a second for the player team or when a preko or
 * ko pose exists. It then adds a gravity Rigidbody that either flings and spins the unit or pops
 * it straight up in its ko pose, and destroys the object once it falls 100 units below the camera.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class UnitKO : MonoBehaviour
{
    bool progressing = false;
    bool player_ko = false;
    string team = "";
    int unit_id = -1;
    Vector3 impact_direction = Vector3.zero;
    Sprite idle_sprite;
    Sprite pre_ko_sprite;
    Sprite ko_sprite;
    Sprite damage_sprite;
    float velocity = 0;
    /// <summary>
    /// The impact direction is normalised, so only its direction matters. A key present with a
    /// blank value clears that sprite, while an absent key leaves it as it was, null on first use.
    /// </summary>
    public void Launch(int _unit_id, Dictionary<string,string> unit_aesthetic_data, Vector3 _impact_direction, bool _player_ko = false, string _team = "")
    {
        if (progressing) { return; }

        player_ko = _player_ko;
        unit_id = _unit_id;

        impact_direction = _impact_direction.normalized;
        team = _team;
        if (unit_aesthetic_data.ContainsKey("standard")) 
        {
            string sprite_filename = unit_aesthetic_data["standard"];
            if(sprite_filename == null || sprite_filename.Trim() == "") { idle_sprite = null; }
            else { idle_sprite = ArborConfig.GetSprite(sprite_filename, "unit_gameplay_aesthetics"); }
        }
        if (unit_aesthetic_data.ContainsKey("preko")) 
        {
            string sprite_filename = unit_aesthetic_data["preko"];
            if(sprite_filename == null || sprite_filename.Trim() == "") { pre_ko_sprite = null; }
            else { pre_ko_sprite = ArborConfig.GetSprite(sprite_filename, "unit_gameplay_aesthetics"); }
        }
        if (unit_aesthetic_data.ContainsKey("ko"))
        {
            string sprite_filename = unit_aesthetic_data["ko"];
            if(sprite_filename == null || sprite_filename.Trim() == "") { ko_sprite = null; }
            else { ko_sprite = ArborConfig.GetSprite(sprite_filename, "unit_gameplay_aesthetics"); }
        }
        if(unit_aesthetic_data.ContainsKey("damage"))
        {
            string sprite_filename = unit_aesthetic_data["damage"];
            if (sprite_filename == null || sprite_filename.Trim() == "") { damage_sprite = null; }
            else { damage_sprite = ArborConfig.GetSprite(sprite_filename, "unit_gameplay_aesthetics"); }
        }

        // Set before the coroutine starts, so a second Launch in the same frame returns at the
        // top.
        progressing = true;
        StartCoroutine(Animate());                
    }

    IEnumerator Animate()
    {
        if(pre_ko_sprite != null) { transform.Find("visuals").GetComponent<SpriteRenderer>().sprite = pre_ko_sprite; }
        else if(damage_sprite != null) { transform.Find("visuals").GetComponent<SpriteRenderer>().sprite = damage_sprite; }
        else if(idle_sprite != null) { transform.Find("visuals").GetComponent<SpriteRenderer>().sprite = idle_sprite; }

        if (player_ko)
        {            
            // Removing these camera components cuts off camera control. The camera's parent is
            // then sent 5 units back along the view direction from the unit, at zoom 3.
            Destroy(Camera.main.GetComponent<ChangeDesiredPositionWithArrowKeys>());
            Destroy(Camera.main.GetComponent<ChangeDesiredZoomWithScrollwheel>());
            Destroy(Camera.main.GetComponent<ChangeDesiredPositionWithCursorAtEdgeOfScreen>());
            Destroy(Camera.main.GetComponent<ForceDesiredZoomOnMobile>());
            Camera.main.transform.parent.GetComponent<HasDesiredPosition>().SetDesiredPosition(transform.position - (Camera.main.transform.forward * 5f));
            Camera.main.transform.parent.GetComponent<HasDesiredZoom>().SetDesiredZoom(3f);
            transform.localScale = Vector3.one * 1f;
            CharacterStatusCanvas.SetVisible(false);
        }
        else { transform.Find("visuals").GetComponent<SpriteRenderer>().color =  new Color(1f, 1f, 1f, 1f); }

        if (pre_ko_sprite != null) { ArborVocalManager.PlayGameplayVocal(unit_id, "preko"); }
        // Gives time for the preko vocal and pose before the body starts falling.
        if (team == "player" || pre_ko_sprite != null || ko_sprite != null) { yield return new WaitForSeconds(1f); }

        Rigidbody rb = gameObject.AddComponent<Rigidbody>();
        rb.useGravity = true;
        if(ko_sprite == null)
        {
            // A sideways impact of (1,0,0) gives (1,3,0), which normalises to about (0.32,0.95,0)
            // and times 5 to about (1.58,4.74,0). Billboarding is switched off so the spin is
            // visible.
            Vector3 dir = (Vector3.up * 3f + impact_direction).normalized * 5f;
            rb.velocity = dir;
            transform.Find("visuals").GetComponent<ShouldBillboard>().enabled = false;
            rb.angularDrag = 0f;
            rb.angularVelocity = Random.onUnitSphere * 100f;
        }
        if(ko_sprite != null)
        {
            // The ko pose is launched straight up with no spin, so the sprite stays readable.
            rb.velocity = (Vector3.up * 5f );
            transform.Find("visuals").GetComponent<SpriteRenderer>().sprite = ko_sprite;
        }
        ArborVocalManager.PlayGameplayVocal(unit_id, "ko");

        // Checks once per frame until the unit is more than 100 units below the camera's height.
        while(transform.position.y - Camera.main.transform.position.y > -100f) { yield return null; }
        Destroy(gameObject);
    }    
}
