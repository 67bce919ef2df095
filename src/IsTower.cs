/*
 * Sets up a tower when it starts. It adds sell and examine behaviors, with the examine text looked
 * up from the tower's "id" datum, and gives the "character" child a small box collider as a
 * selection helper. A static counter tracks enabled towers.
 */
using UnityEngine;

public class IsTower : MonoBehaviour
{
    static int number_of_spawned_towers;

    public static int GetNumberOfSpawnedTowers()
    {
        return number_of_spawned_towers;
    }

    void Start()
    {
        gameObject.AddComponent<AffSell>();
        int id = GetComponent<HasData>().GetDatumInt("id");
        AffExamine examine = gameObject.AddComponent<AffExamine>();
        examine.SetExamineMessage(Tower.GetTowerData(id)["description"]);

        BoxCollider selecting_helper_coll = transform.FindDescendentWithName("character").GetComponent<BoxCollider>();
        if (selecting_helper_coll == null)
        {
            selecting_helper_coll = transform.FindDescendentWithName("character").gameObject.AddComponent<BoxCollider>();
        }
        selecting_helper_coll.center = new Vector3(0f, -0.3f, 0f);
        selecting_helper_coll.size = new Vector3(1f, 0.4f, 0.2f);
    }

    private void OnEnable()
    {
        // Because counting happens on enable and disable, a disabled tower drops out of the count
        // as well as a destroyed one.
        number_of_spawned_towers++;
    }

    private void OnDisable()
    {
        number_of_spawned_towers--;
    }
}
