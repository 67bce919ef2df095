using UnityEngine;

public static class ArborRaycast
{
    // The mask of the named layers (unknown names add nothing).
    public static LayerMask GetLayerMask(params string[] layer_names)
    {
        return LayerMask.GetMask(layer_names);
    }
}
