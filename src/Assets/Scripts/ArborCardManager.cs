using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/*  ArborCardManager
 * 
 *  Purpose : Manages the retrieval of Card (Unit/Tower/Items, up to the devs)
 *              data. Reads in downloaded card type data from the web, and
 *              stores it as a singleton object in this object.
 */
public class ArborCardManager : MonoBehaviour
{
    /***************************************************************************
     *  LIFETIME METHODS *******************************************************
     **************************************************************************/

    private static ArborCardManager instance;       // Singleton reference

    private static CardTypeManifest card_type_manifest;         // The entire manifest
    private static bool initialized;

    private void Awake() {
        if(instance != null && instance != this) {
            Destroy(this.gameObject);
            return;
        }
        instance = this;
        ArborGameObject.DontDestroyOnLoad(this.gameObject); // Persist between scenes

        // Get downloaded card type data, store in single manifest object
        StartCoroutine(Initialize());

        ArborConfig.RegisterOnRefreshedCallback(_OnConfigRefreshed);
    }

    void _OnConfigRefreshed() {
    }

    /***************************************************************************
     *  STATIC METHODS *********************************************************
     **************************************************************************/

    public static string _RefreshCardTypes() {
        return instance.GenerateNewManifest();
    }

    /// <summary>
    /// Clears the current Card Type Manifest and regenerates it from the Spreadsheet.
    /// Then serializes the new manifest as json.
    /// </summary>
    /// <returns></returns>
    string GenerateNewManifest() {
        if(!ArborConfig.IsInitialized()) {
            return ""; // Do nothing, app still booting
        }
        ArborDebug.Log("Refreshing card type manifest...");
        card_type_manifest = new CardTypeManifest();

        // Generate card types for each [card_type] that we have sheets for
        HashSet<CardType> units = CompileCardsOfType("units");
        Debug.Log("Found units [" + units.Count + "]");

        HashSet<CardType> towers = CompileCardsOfType("towers");
        Debug.Log("Found towers [" + towers.Count + "]");

        HashSet<CardType> items = CompileCardsOfType("items");
        Debug.Log("Found items [" + items.Count + "]");

        card_type_manifest.card_types = CompileCardsOfType("units")
                                            .Union(CompileCardsOfType("towers"))
                                            .Union(CompileCardsOfType("items"))
                                            .ToDictionary(k => k.id);               // via Extensions (.ToDictionary)

        // Create new manifest object from the generated info, serialize it
        string new_card_type_manifest_json = JsonConvert.SerializeObject(card_type_manifest);

        // Also save said data locally
        File.WriteAllText(Application.persistentDataPath + "/card_type_data.json", new_card_type_manifest_json);

        // Return the compiled / serialized jason string
        return new_card_type_manifest_json;
    }

    public static string GenerateCharacterStartingCards() {
        // Create new manifest object from the generated info, serialize it
        string new_char_start_manifest_json = JsonConvert.SerializeObject(CompileInitialCardDecks());

        // Also save said data locally
        File.WriteAllText(Application.persistentDataPath + "/character_starting_data.json", new_char_start_manifest_json);

        // Return the compiled / serialized jason string
        return new_char_start_manifest_json;
    }

    static Dictionary<string, Deck> CompileInitialCardDecks() {
        Dictionary<string, Deck> initial_decks = new Dictionary<string, Deck>();

        Dictionary<string, Dictionary<string, string>> query_results = ArborConfig.ParseLargeDatabaseSTR("characters", 100, 500);

        foreach(string char_ID in query_results.Keys) {
            string serialized_cards = query_results[char_ID]["initial_data"]; // will be empty if none exist..
            ArborDebug.Log("INITIAL CHAR DATUM [" + serialized_cards + "]");
            
            Deck result_deck = null; 
            try {
                result_deck = JsonConvert.DeserializeObject<Deck>(serialized_cards);
            } catch(Exception e) {
                ArborDebug.LogError("[ArborCardManager.CompileInitialCardDecks] Error at char_id [" + char_ID + "] [" + e.Message + "]");
                continue;
            }
            
            if(result_deck != null) {
                initial_decks.Add(char_ID, result_deck);
            }
        }

        return initial_decks;
    }

    HashSet<CardType> CompileCardsOfType(string sheet_name) {
        HashSet<CardType> card_types_of_type = new HashSet<CardType>();

        List<string> header_row = new List<string>();
        ArborSpreadsheetQuery query = ArborConfig.Query("A4:Z4", sheet_name);
        for(int cx = 0; cx < query.GetWidth(); ++cx) {
            string header_cell = query.GetString(cx, 0);
            if(header_cell != null && header_cell.Trim() != "") {
                header_row.Add(header_cell);
            }
        }
        Dictionary<string, Dictionary<string, string>> query_results = ArborConfig.ParseLargeDatabaseSTR(sheet_name, 100, 500);

        foreach(string card_id in query_results.Keys) {
            // Receptacle of values, each card_type can have any number of attributes, so we combine into 1 dict/list
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            // Fill it with attributes
            foreach(string attribute_index in header_row) {
                attributes[attribute_index] = query_results[card_id][attribute_index];
            }

            CardType card_type = new CardType(  sheet_name + "_" + card_id, 
                                                new HashSet<string>() { sheet_name },
                                                attributes); // Pass in attributes as is, no need to generate secondary collection

            card_types_of_type.Add(card_type);
        }
        return card_types_of_type;
    }

    static IEnumerator Initialize() {
        if(initialized) {
            yield break;
        }
        bool data_downloaded = false;
        // Retrieve CARD TYPE DATA
        ArborWeb.Get(
            "https://assets.example/" + ArborConfig.GetCurrentProjectShortcode() + "/card_type_data.json",
            delegate (string s, byte[] b) { // Success
                data_downloaded = true;
                card_type_manifest = JsonConvert.DeserializeObject<CardTypeManifest>(s);
            },
            null, // No monitor
            delegate (string s) { // Failure
                ArborDebug.LogWarning("CARD TYPE INIT Failure : [" + s);
            }, 
            null, 20, false, true, false
            );

        while(!data_downloaded) {
            yield return null;
        }
        initialized = true;
    }

    public static CardType GetCardType(string card_type_id) {
        if(!initialized) {
            return null; // Not loaded yet (card data wasn't downloaded yet)
        }

        if(!card_type_manifest.card_types.ContainsKey(card_type_id)) {
            ArborDebug.LogError("[ArborCardManager.GetCardTypeDatum] can not find card type [" + card_type_id + "]");
            return null;
        }
        return card_type_manifest.card_types[card_type_id];
    }
}
