/*
 * Component whose Start is empty, so attaching it adds no runtime behavior.
 */
using UnityEngine;

public class IsProp : MonoBehaviour
{
    void Start()
    {

    }
}
