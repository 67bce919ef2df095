using UnityEngine;

using Yarn;

[System.Serializable]
public class YarnTranslation
{
    public string languageName;

    public TextAsset text;

    public YarnTranslation(string LanguageName, TextAsset Text = null)
    {
        languageName = LanguageName;
        text = Text;
    }
}

public class YarnProgram : ScriptableObject
{
    ///<summary>
    ///The compiled program's bytes. Unity will serialize this as base-64 text.
    ///</summary>
    [SerializeField, HideInInspector]
    public byte[] compiledProgram;

    ///<summary>
    ///The (default) base localisation as a string table CSV. Used when
    ///displaying the program in editors like the Visual Studio Code
    ///extension.
    ///</summary>
    [SerializeField]
    public TextAsset baseLocalisationStringTable;

    [SerializeField]
    public string baseLocalizationId;

    public Yarn.Program GetProgram()
    {
        return Yarn.Program.Parser.ParseFrom(compiledProgram);
    }

    /// <summary>
    /// Contains all the translations that this program contains.
    /// </summary>
    ///
    /// <remarks>As part of our localisation procedure, we specify a
    /// default language (sometimes referred to as a 'base
    /// localisation'). The source code contains the text for the
    /// dialogue lines in this base localisation, and the we store the
    /// unique ID of each string, along with the source text that
    /// appeared in the Yarn file, the original source file, and the
    /// line of that file, in a string table CSV file. The base
    /// localisation may not have an explicit name; it's effectively
    /// whatever's in the source code.</remarks>
    [SerializeField, HideInInspector]
    public YarnTranslation[] localizations = new YarnTranslation[0];
}
