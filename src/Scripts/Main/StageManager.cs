/*
 * Clears Door's area-transition flag when the scene starts, then waits one second.
 */
using System.Collections;
using UnityEngine;

public class StageManager : MonoBehaviour
{
    IEnumerator Start()
    {
        Door.is_transitioning_area = false;
        yield return new WaitForSeconds(1f);
    }
}
