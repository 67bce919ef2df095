/*
 * Makes its object a trigger zone that shows a toast while a collider on the "player" team is
 * inside it. SetData supplies the string id. Awake adds a collider and a rigidbody if they are
 * missing, makes the collider a trigger and turns off the rigidbody's gravity. Enter and stay
 * events then request the toast.
 */
using UnityEngine;

public class HasToast : MonoBehaviour
{
    private string general_string_id = "";

    public void SetData(string args)
    {
        this.general_string_id = args.Trim();
    }

    private void Awake()
    {
        this.gameObject.layer = LayerMask.NameToLayer("has_toast");
        var col = GetComponent<Collider>();
        if(col == null)
        {
            col = gameObject.AddComponent<BoxCollider>();
        }
        col.enabled = true;
        var rg = GetComponent<Rigidbody>();
        if(rg==null)
        {
            rg = this.gameObject.AddComponent<Rigidbody>();
        }

        col.isTrigger = true;
        rg.useGravity = false;
    }

    private void OnTriggerEnter(Collider collision)
    {
        ConsiderToast(collision);
    }

    private void OnTriggerStay(Collider collision)
    {
        // This runs on every physics step while the collider stays, so the toast is requested
        // repeatedly for as long as the player remains inside.
        ConsiderToast(collision);
    }

    private void ConsiderToast(Collider collision)
    {
        var htt = collision.GetComponent<HasTeam>();
        if(htt == null)
        {
            return;
        }
        if(htt.GetTeamName() != "player")
        {
            return;
        }
        // Until SetData gives an id, it stays empty and no toast is requested.
        if(general_string_id == "" || general_string_id == null)
        {
            return;
        }
        var message = ArborConfig.DB(general_string_id, "db_strings");
        ToastCanvas.Request(message);
    }
}
