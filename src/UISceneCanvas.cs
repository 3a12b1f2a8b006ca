/*
 * Binds its Canvas to the main camera on Awake and, when a layer name is set, moves the canvas to
 * that sorting layer.
 */
using UnityEngine;

public class UISceneCanvas : MonoBehaviour
{
	[Tooltip("The name of the Canvas Sorting Layer that this canvas should be on once it's been set up with the main camera.")]
	public string UISceneCanvasSortingLayer;
	void Awake()
	{
		Canvas canvas = GetComponent<Canvas>();
		canvas.worldCamera = Camera.main;
		if(!string.IsNullOrEmpty(UISceneCanvasSortingLayer))
		{
			canvas.sortingLayerName = UISceneCanvasSortingLayer;
		}
	}
}
