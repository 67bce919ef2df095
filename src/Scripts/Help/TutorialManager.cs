using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TutorialManager : MonoBehaviour {

	static TutorialManager instance;
	public Sprite arrow_sprite;
	GameObject arrow_gameobject;

	private float timer;

	Coroutine current_tutorial;

	private void Awake() {
		if(instance != null && instance != this){
			DontDestroyOnLoad(gameObject);
			return;
		}

		instance = this;
		ArborGameObject.DontDestroyOnLoad(gameObject);
		ArborConfig.RegisterOnRefreshedCallback(_OnConfigRefreshed);
	}

	private void _OnConfigRefreshed(){
		StartCoroutine(PollForTutorials());
	}

	//presumbly whenever a new tutorial means we have to do this...
	private IEnumerator PollForTutorials(){

		while(true){

			//Placing towers 1 ==================
			if(!ArborPlayerPrefs.GetBool("__tutorial_finished_placing_towers",false)){
				current_tutorial = StartCoroutine(PlacingTowers1());
				yield return current_tutorial;
			}

			yield return null;
		}
	}

	//Placing towers 1 ==================
	private IEnumerator PlacingTowers1(){

		while(GameplayManager.GetCurrentState() == default(GameplayState)){
			yield return null;
		}

		ArborPlayerPrefs.SetBool("__tutorial_finished_placing_towers",true);

		//give player a little bit of money just so they can place 1 tower
		Item.ChangeItemInInventory(Unit.GetEntityForPlayer(),ItemType.DOLLAR,30);

		//setup a big arrow if it doesn't already exist.
		if(arrow_gameobject == null){
			arrow_gameobject = new GameObject();
			arrow_gameobject.name = "tutorial_arrow";
			arrow_gameobject.AddComponent<SpriteRenderer>().sprite = arrow_sprite;
			arrow_gameobject.GetComponent<SpriteRenderer>().color = Color.black;
		}

		HashSet<Vector2Int> placeable_positions = IsPlaceable.GetUnfilledPlaceableTiles();
		if(placeable_positions.Count <= 0){
			Destroy(arrow_gameobject);
			yield break;
		}

		//Find closest placeable tile to spawn point
		Vector2Int target_position = Vector2Int.zero;
		Vector3Int spawn_point = IsEnemySpawn.GetFirstExistentPoint(); 
		float nearest_distance = Single.MaxValue;
		foreach(Vector2Int tile_location in placeable_positions){
			float distance = Vector3.Distance(new Vector3(tile_location.x,0,tile_location.y),spawn_point);
			if(distance < nearest_distance){
				nearest_distance = distance;
				target_position = tile_location;
			}
		}

		//Target has been acquired.
		Vector3 final_pos = new Vector3(target_position.x,1.5f,target_position.y);

		//Enables an arrow and wait until player has chosen a tile to build at.
		while(!TowerSelectionGameplayPane.HasTarget()){
			timer -= 1f;
			if(timer < 0){
				timer = 180;
				DebugMiniText.Create(final_pos+Vector3.up*2,"(click it!)",Color.white,Color.white,0.75f,40);
			}
			arrow_gameobject.transform.position = final_pos + (Vector3.up*Mathf.Abs(Mathf.Sin(Time.time*5))*2f);
			yield return null;
		}

		Destroy(arrow_gameobject);

		//Highlight the first tower in the list (it should be Turret)

		//Wait until the player has actually built something before turning off tutorial.
		List<GameObject> tower_buttons = TowerSelectionGameplayPane.GetTowerIcons();
		while(IsTower.GetNumberOfSpawnedTowers() <= 0){
			if(tower_buttons.Count <= 0){
				yield break;
			}
			tower_buttons[0].transform.localScale = Vector3.one * (1f + Mathf.Abs(Mathf.Sin(Time.time*3))*0.15f) ;
			yield return null;
		}

		tower_buttons[0].transform.localScale = Vector3.one;
	}

	private void OnDestroy() {
		StopAllCoroutines();
	}

	private void Update() {
		if(WaveManager.GetCurrentStageProgress() > 0.02f && current_tutorial != null){
			//If player managed to place a tower such that it killed enough enemies this awaits is
			//probably obsolete.
			//OR...the player is spamming "begin battle" too fast initially before any decisions are made
			StopCoroutine(current_tutorial);
		}
	}
}
