/*
 * Copies the world position of a Content object, found by name under the parent, onto this object
 * whenever SetPosition is called.
 */
using UnityEngine;
using Runaway.Extensions;

public class ViewportUpdater : MonoBehaviour
{
	private Transform _viewportToMimic;
	
	private void Awake()
	{
		_viewportToMimic = transform.parent.SearchForNamedChild<Transform>("Content", true);
	}
	
	public void SetPosition()
	{
		transform.position = _viewportToMimic.position;
	}
}
