using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Description:
/// Hundreds of buttons need to be instantiated based on an array of desired options.
/// This script is meant to be used in those cases, where a string is paired with a "UnityAction". Such a pair requires the two to be combined
/// in the instantiation process, which require a previously prepared class.
/// 
/// This is less important for just text, which does translate to other languages, than it is for function callbacks.
/// When a prefab is spawned in, and then a target function is saved as a UnityAction... there's no convenient reference to what the label on the button
/// was.
/// 
/// </summary>
public class StringFunctionPair
{
    /// <summary>
    /// Label kept beside its callback, so the button's text can still be found after the prefab is
    /// spawned.
    /// </summary>
    public string s;
    public UnityAction callback;

    /// <summary>
    /// This constructs our class StringFunctionPair.
    /// </summary>
    /// <param name="_s"></param>
    /// <param name="_callback"></param>
    public StringFunctionPair(string _s, UnityAction _callback)
    {
        // Both values are stored as given, and neither is checked for null.
        s = _s;
        callback = _callback;
    }
}
