/*
 * Creates and removes input blockers through the injected InputBlockerController, with one slot
 * per BlockerLayer. The All, HUD and World layers each keep a single blocker that nested requests
 * share. Each extra CreateBlockingLayer raises that layer's reference count and each
 * RemoveBlockingLayer lowers it, so the blocker is killed only when removals catch up with
 * creations. The HUDandWorld layer instead stacks a new blocker for every request and shows only
 * the top one. UIBlocked follows the HUD blocker, and a separate list of button names records
 * which buttons callers mark as exempt.
 */
using CatCafe.Enums;
using CatCafe.UI;
using CatCafe.UI.InputBlocking;
using CatCafe.UIControllers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

using Debug = UnityEngine.Debug;

namespace CatCafe.Managers
{
	public class InputBlockerManager
	{
		private InputBlockerController _inputBlockerController;
		private IList<string> _unblockedButtons = new List<string>();

		/// <summary>
		/// Blockers for the HUDandWorld layer, newest on top; every entry below the top stays
		/// inactive until the entries above it are removed.
		/// </summary>
		private Stack<InputBlocker> _HUDandWorldBlockers = new Stack<InputBlocker>();
		private InputBlocker _allBlocker;
		/// <summary>
		/// Counts requests beyond the first, not the total: one create leaves it at 0, a second
		/// raises it to 1, and then two removals are needed before Kill runs; the HUD and World
		/// counts work the same way.
		/// </summary>
		private int _referenceAllBlockerAmount = 0;
		private InputBlocker _HUDBlocker;
		private int _referenceHUDBlockerAmount = 0;
		private InputBlocker _worldBlocker;
		private int _referenceWorldBlockerAmount = 0;

		public bool UIBlocked { get; private set; } = false;

		[Inject]
		void Initialise(InputBlockerController inputBlockerController)
		{
			_inputBlockerController = inputBlockerController;
		}

		/// <summary>
		/// An existing layer blocker is reused rather than replaced, so fade, tapToClose, handle
		/// and visible only take effect when a new blocker is created.
		/// </summary>
		public void CreateBlockingLayer(BlockerLayer layer, bool fade = true, bool tapToClose = false, OnBlockerDismissedHandler handle = null, bool visible = true)
		{
			const int FRONT_SORTING_ORDER = 10000;
			string canvasLayer;

			switch (layer)
			{
				case BlockerLayer.All:
					if (_allBlocker != null)
					{
						_referenceAllBlockerAmount++;
						// If StopKillingBlocker returns true, the count goes back to zero, so the
						// next removal kills the blocker instead of only decrementing.
						if (_allBlocker.StopKillingBlocker()) _referenceAllBlockerAmount = 0;

						return;
					}

					canvasLayer = "FrontOfEverything";
					_allBlocker = _inputBlockerController.CreateInputBlocker(canvasLayer, FRONT_SORTING_ORDER, true, fade, tapToClose, handle, visible);
					break;
				case BlockerLayer.HUD:
					if (_HUDBlocker != null)
					{
						_referenceHUDBlockerAmount++;
						// UIBlocked is set on both the reuse and the create path, and
						// RemoveBlockingLayer clears it only when the HUD blocker is actually
						// killed.
						UIBlocked = true;
						_HUDBlocker.BlockAllBehind(false);
						if (_HUDBlocker.StopKillingBlocker()) _referenceHUDBlockerAmount = 0;

						return;
					}

					canvasLayer = "UI";
					UIBlocked = true;
					_HUDBlocker = _inputBlockerController.CreateInputBlocker(canvasLayer, FRONT_SORTING_ORDER, false, fade, tapToClose, handle, visible);
					_HUDBlocker.BlockAllBehind(false);
					break;
				case BlockerLayer.World:
					if (_worldBlocker != null)
					{
						_referenceWorldBlockerAmount++;
						if (_worldBlocker.StopKillingBlocker()) _referenceWorldBlockerAmount = 0;

						return;
					}

					_referenceWorldBlockerAmount = 0;
					canvasLayer = "FrontEffects";
					_worldBlocker = _inputBlockerController.CreateInputBlocker(canvasLayer, FRONT_SORTING_ORDER, true, fade, tapToClose, handle, visible);
					break;
				case BlockerLayer.HUDandWorld:
					canvasLayer = "UI";

					int sortingOrder = FRONT_SORTING_ORDER;

					// Only the top blocker stays active. It is hidden and stays on the stack
					// beneath the new one, which sorts one above it; for example, 10000 becomes
					// 10001.
					if (_HUDandWorldBlockers.Count > 0)
					{
						InputBlocker previousInputBlocker = _HUDandWorldBlockers.Peek();

						if (previousInputBlocker != null)
						{
							previousInputBlocker.gameObject.SetActive(false);
							sortingOrder = previousInputBlocker.BlockerCanvas.sortingOrder + 1;
						}
					}

					InputBlocker inputBlocker = _inputBlockerController.CreateInputBlocker(canvasLayer, sortingOrder, true, fade, tapToClose, handle, visible);
					_HUDandWorldBlockers.Push(inputBlocker);

					break;
			}
		}

		/// <summary>
		/// Mirrors the reference counting in CreateBlockingLayer; a call for a layer with no
		/// blocker, or an empty HUDandWorld stack, does nothing.
		/// </summary>
		public void RemoveBlockingLayer(BlockerLayer layer, float animationDuration = 0.2f)
		{
			switch(layer)
			{
				case BlockerLayer.All:
					if (_allBlocker == null) return;
					if (_referenceAllBlockerAmount > 0)
					{
						_referenceAllBlockerAmount--;
						return;
					}
					_allBlocker.Kill(animationDuration);
					break;
				case BlockerLayer.HUD:
					if (_HUDBlocker == null) return;
					if (_referenceHUDBlockerAmount > 0)
					{
						_referenceHUDBlockerAmount--;
						return;
					}
					UIBlocked = false;
					_HUDBlocker.Kill(animationDuration);
					break;
				case BlockerLayer.World:
					if (_worldBlocker == null) return;
					if (_referenceWorldBlockerAmount > 0)
					{
						_referenceWorldBlockerAmount--;
						return;
					}
					_worldBlocker.Kill(animationDuration);
					break;
				case BlockerLayer.HUDandWorld:
					// The top blocker is killed and popped. The second check then reactivates
					// the one beneath it.
					if (_HUDandWorldBlockers.Count > 0)
					{
						InputBlocker inputBlocker = _HUDandWorldBlockers.Pop();
						// A null entry is still popped, but nothing is killed for it.
						if (inputBlocker != null && inputBlocker.gameObject != null)
						{
							inputBlocker.gameObject.SetActive(true);
							inputBlocker.Kill(animationDuration);
						}
					}

					// Checked again after the pop: if a blocker is left, it becomes the top and is
					// made visible again, and with none the layer is clear.
					if (_HUDandWorldBlockers.Count > 0)
					{
						InputBlocker inputBlocker = _HUDandWorldBlockers.Peek();
						if (inputBlocker != null && inputBlocker.gameObject != null)
						{
							inputBlocker.gameObject.SetActive(true);
						}
					}
					break;
			}
			
		}

		/// <summary>
		/// Names are kept in a list, so the same name can be added twice; Remove drops one
		/// occurrence, and CheckGameObjectInUnblockedList stays true until every copy is removed.
		/// </summary>
		public void AddGameObjectToUnblockedList(string buttonName)
		{
			_unblockedButtons.Add(buttonName);
		}

		public bool CheckGameObjectInUnblockedList(string buttonName)
		{
			return _unblockedButtons.Contains(buttonName);
		}

		public void RemoveObjectFromUnblockedList(string buttonName)
		{
			_unblockedButtons.Remove(buttonName);
		}
	}
}
