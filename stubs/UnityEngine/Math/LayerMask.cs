// Stand-in for Unity: LayerMask (bit mask over 32 layers; names from a fixed table of Unity's built-ins and the game's layers).
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    [Serializable, JsonObject(MemberSerialization.Fields)]
    public struct LayerMask
    {
        int m_Mask;

        // Index = layer number; the game's own layers start at 8 like Unity's user layers.
        static readonly string[] layer_names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "player", "placeable_spot", "raised_wall_model", "has_toast", "", "", "", "",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
        };

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int mask) => new LayerMask { m_Mask = mask };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(layer_names, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? layer_names[layer] : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
