/*
 * Forces the attached renderer's sorting order to desired_sorting_order every frame, overwriting
 * any other change; without a Renderer it does nothing.
 */
using UnityEngine;

public class SetSortingOrder : MonoBehaviour
{
	private Renderer rend;
	public int desired_sorting_order;
	public void Launch(int _sorting_order)
	{
		desired_sorting_order = _sorting_order;
	}
    void Start()
    {
        rend = this.GetComponent<Renderer>();
    }

    void Update()
    {
        if (rend == null)
		{
			return;
		}
		rend.sortingOrder = desired_sorting_order;
    }
}
