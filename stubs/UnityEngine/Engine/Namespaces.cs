// Stand-in for Unity: namespaces that the game names in `using` lines.
namespace UnityEngine.Serialization
{
	/// <summary>
	/// Unlike Unity's attribute, which takes the old field name, this one takes no arguments.
	/// </summary>
	public class FormerlySerializedAsAttribute : System.Attribute { }
}
namespace UnityEngine.Experimental.Rendering { public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm = 8 } }
namespace UnityEngine.Rendering { public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly } }
namespace UnityEngine.U2D { public class SpriteAtlas : Object { } }
namespace UnityEngine.Audio { public class AudioMixer : Object { } }
namespace UnityEngine.UIElements { public enum Position { Relative, Absolute } }
namespace UnityEngine.Assertions.Must { public static class MustExtensions { } }
namespace TMPro { public class TextMeshProUGUI : UnityEngine.UI.MaskableGraphic { } }
