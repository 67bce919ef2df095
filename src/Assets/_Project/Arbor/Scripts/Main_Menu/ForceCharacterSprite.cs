/*
 * Applies a unit's aesthetic pack to the UnitCharacterVisuals on this object each time the config
 * reports a refresh. It uses the fixed unit_id, or the selected character's unit when unit_id is
 * left at -1. The callback is registered in Start and removed in OnDestroy.
 */
using UnityEngine;

public class ForceCharacterSprite : MonoBehaviour {

    // ----------[ INITIALIZATION ]----------
    public int unit_id = -1; // The unit id should be either forced (the cheat) or selected (the game).
    public string starting_sprite_name = "standard";
    private UnitCharacterVisuals visuals;

    void Start() {
        ArborConfig.RegisterOnRefreshedCallback(this._OnConfigRefreshed);
    }

    private void _OnConfigRefreshed() {
        visuals = GetComponent<UnitCharacterVisuals>();
        // Once resolved, the id is stored, so later refreshes keep the first selected unit.
        if(unit_id == -1) {
            unit_id = Character.GetSelectedCharacterUnitID();
        }
        visuals.SetNewAesthetics(Unit.GetAestheticPack(unit_id),starting_sprite_name);
    }

    void OnDestroy() {
        ArborConfig.UnRegisterOnRefreshedCallback(this._OnConfigRefreshed);    
    }

    void Update() {
    }

}
