/*
 * A mutable holder that request coroutines fill in, so callers can read the status, text, bytes,
 * texture or an arbitrary object once the coroutine finishes.
 */
using UnityEngine;

public class ArborWebResult
{
    public int status_code;
    public byte[] data;
    public Texture2D tex;
    public object blob;

    /// <summary>
    /// Starts as a failure, so a result that was never Set reads as an error.
    /// </summary>
    public bool error = true;
    public string text = "";
    public float value = -1f;

    public ArborWebResult()
    {
        error = true;
    }

    public void Set(bool error, int status_code, string text, byte[] data, float value, Texture2D _tex)
    {
        this.error = error;
        this.status_code = status_code;
        this.text = text;
        this.data = data;
        this.value = value;
        tex = _tex;
    }

    /// <summary>
    /// Marks success but leaves status, text, bytes and texture as they were.
    /// </summary>
    public void Set(object blob)
    {
        this.blob = blob;
        error = false;
    }
}
