/*
 * Lets a node's constructor refuse to continue when the engine created it, throwing an error that
 * names the node's runtime type.
 */
using System;
using Godot;

namespace GarvoRix.Scripts.App;

/// <summary>Guards a node whose every value is passed in by whoever builds it. Godot calls
///  a node's constructor again when the engine instances it from a scene, with no way to feed
///  the real ones through — so a scene that used one would run with placeholders.</summary>
internal static class CodeBuiltNode {
	/// <summary>
	/// Returns without effect when the flag is false.
	/// </summary>
	public static void RequireRealConstructor(Node node, bool builtByGodot)
	{
		if (builtByGodot)
		{
			throw new InvalidOperationException(
				$"{node.GetType().Name} must be built in code with its services, not by Godot.");
		}
	}
}
