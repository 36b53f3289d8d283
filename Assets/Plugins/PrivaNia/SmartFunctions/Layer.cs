/*
 * Assigns one layer to a component's GameObject and to every descendant, setting the children
 * before the parent.
 */
using UnityEngine;

namespace Lanneza
{
public class Layer
{
	public static void SetLayerRecursive(Component component, int layer)
	{
		foreach (Transform child in component.transform) {
			SetLayerRecursive(child, layer);
		}
		component.gameObject.layer = layer;
	}
}
}
