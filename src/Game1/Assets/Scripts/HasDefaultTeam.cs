using UnityEngine;


/// <summary>
/// <c>HasDefaultTeam</c> assigns the configured team name to the HasTeam component of this
/// GameObject in its Start() function.
/// </summary>
[RequireComponent(typeof(HasTeam))]
public class HasDefaultTeam : MonoBehaviour {

    public string team_name = "";

    // Use this for initialization
    void Start() {
        this.GetComponent<HasTeam>().SetTeamName(this.team_name);
    }

}
