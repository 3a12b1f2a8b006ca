/*
 * Subclass of BaseGameCanvas that adds no members of its own.
 */
using UnityEngine;
using CatCafe.UI.Canvases;

namespace CatCafe.UI.Canvases
{
	public class MenuPanelCanvas : BaseGameCanvas
	{
	}
}
