/*
 * Packs values clamped to 0..1 into integer bit fields of one float. Each overload fills at most
 * 24 bits, and a float holds whole numbers up to 2^24 exactly, so the fields survive the
 * conversion. The four-, three- and two-channel forms use 6, 8 and 12 bits per channel.
 */
using UnityEngine;

public static class Packer
{
    public static float ToFloat(float x, float y, float z, float w)
    {
        x = Mathf.Clamp(x, 0f, 1f);
        y = Mathf.Clamp(y, 0f, 1f);
        z = Mathf.Clamp(z, 0f, 1f);
        w = Mathf.Clamp(w, 0f, 1f);
        // Each channel is quantised to 0..63 and shifted by 6 bits per slot. For example, x=1,
        // y=0.5 and z=w=0 give 63 + (31 << 6) = 2047.
        return
            (Mathf.FloorToInt(w * 63) << 18) +
            (Mathf.FloorToInt(z * 63) << 12) +
            (Mathf.FloorToInt(y * 63) << 6) +
            Mathf.FloorToInt(x * 63);
    }

    /// <summary>
    /// Clamps here and again inside the four-float overload; the result is the same.
    /// </summary>
    public static float ToFloat(Vector4 factor)
    {
        return ToFloat(Mathf.Clamp01(factor.x), Mathf.Clamp01(factor.y), Mathf.Clamp01(factor.z), Mathf.Clamp01(factor.w));
    }

    public static float ToFloat(float x, float y, float z)
    {
        x = Mathf.Clamp(x, 0f, 1f);
        y = Mathf.Clamp(y, 0f, 1f);
        z = Mathf.Clamp(z, 0f, 1f);
        // The floor here is kinda unnecessary if you're using ints, but it's harmless.
        return
            (Mathf.FloorToInt(z * 255) << 16) +
            (Mathf.FloorToInt(y * 255) << 8) +
            Mathf.FloorToInt(x * 255);
    }

    public static float ToFloat(float x, float y)
    {
        x = Mathf.Clamp(x, 0f, 1f);
        y = Mathf.Clamp(y, 0f, 1f);
        // Two 12-bit fields; x=y=1 gives 4095 + (4095 << 12) = 16777215, the 24-bit maximum.
        return
            (Mathf.FloorToInt(y * 4095) << 12) +
            Mathf.FloorToInt(x * 4095);
    }
}
