// Setting an inspector field that the script keeps private ([SerializeField]), as Unity's inspector does.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static partial class Game
	{
		/// <summary>Sets a [SerializeField] private field, as Unity's inspector does.</summary>
		static void SetSerialized(Component component, string field, object value)
		{
			component.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(component, value);
		}
	}
}
