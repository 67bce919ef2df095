/*
 * CreateGenerator spawns a sphere under this object with HasData and HasTeam added. It attaches an
 * hp-over-time buff to the new entity, sets the team to "player", and creates a further buff with
 * an empty name.
 */
using UnityEngine;

public class DISPOSEPLS_SpawnGenerator : MonoBehaviour {
	// Use this for initialization
	void Start() {
	}
	
	// Update is called once per frame
	void Update() {
	}

    void CreateGenerator(){
        GameObject generator = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        // Height is fixed at 0.4 whatever this object's y is.
        generator.transform.position = new Vector3(transform.position.x, 0.4f, transform.position.z);
        HasData data = generator.AddComponent<HasData>(); 
        HasTeam team = generator.AddComponent<HasTeam>(); 
        Buff.CreateBuffOnEntity(data.GetEntity(), new BuffChangeStatOverTime("hp", -2, 1));
        team.SetTeamName("player");
        Buff.Create(data.GetEntity(), "");
    }
}
