// Stand-in for RSG (C# Promises): src/ only has `using RSG;` and names no RSG type, so this marker makes the namespace exist.
namespace RSG
{
	public static class RSGNamespaceMarker
	{
	}
}
