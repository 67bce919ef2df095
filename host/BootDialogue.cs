// Setting an inspector field that the script keeps private ([SerializeField]), as Unity's inspector does.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		/// <summary>UIChild's RectTransform.</summary>
		static RectTransform Panel(GameObject parent, string name, params System.Type[] components)
		{
			return UIChild(parent, name, components).GetComponent<RectTransform>();
		}

		/// <summary>Sets a [SerializeField] private field, as Unity's inspector does.</summary>
		static void SetSerialized(Component component, string field, object value)
		{
			component.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(component, value);
		}
	}
}
