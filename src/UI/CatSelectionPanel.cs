/*
 * An empty UIBehaviour subclass with no fields, methods or behaviour of its own.
 */
using CatCafe.Managers;
using UnityEngine;
using UnityEngine.UI;
using CatCafe.Localization;
using CatCafe.Enums;
using Zenject;
using CatCafe.Data;

namespace CatCafe.UI
{
	public class CatSelectionPanel : UIBehaviour
    {
    }
}
