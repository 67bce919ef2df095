// Stand-in for Unity: namespaces that the game names in `using` lines, with the few attributes it uses.
namespace UnityEngine.Serialization
{
	[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
	public class FormerlySerializedAsAttribute : System.Attribute { public FormerlySerializedAsAttribute(string old_name) { } }
}
namespace UnityEngine.Experimental.Rendering { public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm = 8 } }
namespace UnityEngine.Rendering { public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly } }
namespace UnityEngine.U2D { public class SpriteAtlas : Object { } }
namespace UnityEngine.Audio { public class AudioMixer : Object { } }
namespace UnityEngine.UIElements { public enum Position { Relative, Absolute } }
namespace UnityEngine.Assertions.Must { public static class MustExtensions { } }
namespace TMPro { public class TextMeshProUGUI : UnityEngine.UI.MaskableGraphic { public string text = ""; } }
