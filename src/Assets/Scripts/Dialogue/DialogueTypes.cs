/*
 * Data types for dialogue. DialogueRequest names a Yarn start node with an optional completion
 * callback. DialogueNode bundles one shown line: text, speaker, sprite, screen side, audio id,
 * tap-to-proceed flag, unit transform, Yarn option set and an int callback. The variable storage
 * satisfies Yarn's interface with members that do nothing, and ArborDialogueData offers one static
 * string dictionary. LineInfo wraps a Yarn.Line.
 */
using System.Collections.Generic;
using UnityEngine;
using Yarn;

public class DialogueRequest {
  public System.Action finished_callback;
  public string dialogue_start_node_name = "";
  /// <summary>
  /// The callback defaults to null when omitted.
  /// </summary>
  public DialogueRequest(string _start_node_name, System.Action _finished_callback = null){
    this.dialogue_start_node_name = _start_node_name;
    this.finished_callback = _finished_callback;
  }
}

public class DialogueNode {
  public string dialogue_text;
  public Sprite char_sprite;
  public string char_name;
  public DialogueCharPosition dialogue_position;
  public string audio_clip_id;
  public bool should_wait_for_user_tap_to_proceed;
  public Transform unit_transform;
  public Yarn.OptionSet options;
  /// <summary>
  /// Takes an int and is stored exactly as passed to the constructor.
  /// </summary>
  public System.Action<int> options_selection_callback;
  public DialogueNode(string _dialogue_text, string _char_name, 
    Sprite _char_sprite, DialogueCharPosition _position, 
    string _audio_clip_id, bool _user_tap_prompt_proceed, 
    Transform _unit_t, Yarn.OptionSet _options, System.Action<int> _options_selection_callback){
    this.dialogue_text = _dialogue_text;
    this.char_sprite = _char_sprite;
    this.char_name = _char_name;
    this.dialogue_position = _position;
    this.audio_clip_id = _audio_clip_id;
    this.should_wait_for_user_tap_to_proceed = _user_tap_prompt_proceed;
    this.unit_transform = _unit_t;
    this.options = _options;
    this.options_selection_callback = _options_selection_callback;
  }
}

// The interface required for variable storage
// Required for compiling and running dialogue
public class ArborDialogueVariableStorage : VariableStorage {
  /// <summary>
  /// Every member is a no-op, so stored variables are discarded and GetValue always returns null.
  /// </summary>
  public void Clear () {}
  public Yarn.Value GetValue (string variable_name) {return null;}
  public void SetValue (string variable_name, Yarn.Value value) {}
  public void SetValue (string variable_name, string string_value) {}
  public void SetValue (string variable_name, float float_value) {}
  public void SetValue (string variable_name, bool bool_value) {}
}

public class ArborDialogueData {
  public ArborDialogueData(){}

  /// <summary>
  /// Static, so every instance and caller shares the same dictionary.
  /// </summary>
  public static Dictionary<string, string> strings = new Dictionary<string, string>();
}

// Used so I can track the line that I'm leaving when the runner is prematurely stopped.
internal class LineInfo {
  public Yarn.Line line;
  public LineInfo(Line _line) {
    line = _line;
  }
}

/// <summary>
/// Only two sides exist for placing the speaker.
/// </summary>
public enum DialogueCharPosition { LEFT, RIGHT }
