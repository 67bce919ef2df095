/*
 * Lets other code subscribe to damage events; NotifyDidDamage passes the collision normal to every
 * registered callback, in registration order.
 */
using UnityEngine;

public class IsDamaging : MonoBehaviour
{
    private DelegateVoidVector3Param _did_damage_callbacks;

    public void RegisterDidDamageCallback(DelegateVoidVector3Param callback)
    {
        // Adding the same callback twice makes it run twice per notification.
        if(callback != null)
        {
            this._did_damage_callbacks += callback;
        }
    }

    public void UnregisterDidDamageCallback(DelegateVoidVector3Param callback)
    {
        this._did_damage_callbacks -= callback;
    }

    public void NotifyDidDamage(Vector3 normal_of_collision)
    {
        if(this._did_damage_callbacks!=null)
        {
            this._did_damage_callbacks(normal_of_collision);
        }
    }
}
