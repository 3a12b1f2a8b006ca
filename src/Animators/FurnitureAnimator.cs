/*
 * Draws a furniture piece with the base renderer plus an optional second foreground sprite, and
 * keeps that foreground sprite's sort order and tint in step with the main one. Injection supplies
 * the resource manager and the foreground child, and SetFurnitureSprite relies on both. Update
 * recomputes the foreground order every frame.
 */
using CatCafe.Data;
using CatCafe.Managers;
using Runaway.Extensions;
using UnityEngine;
using Zenject;

namespace CatCafe.Animators
{
	public class FurnitureAnimator : RendererBase
	{
		private ResourceManager _resourceManager;

		private SpriteRenderer _foregroundRenderer;

		[Inject]
		private void Initialize(ResourceManager resourceManager)
		{
			_resourceManager = resourceManager;
			_foregroundRenderer = this.transform.SearchForNamedChild<SpriteRenderer>("ForegroundRenderer");
		}

		public SpriteRenderer Renderer
		{
			get { return _renderer; }
		}

		public SpriteRenderer ForegroundRenderer
		{
			get { return _foregroundRenderer; }
		}

		public void SetFurnitureSprite(FurnitureItemData furnitureData)
		{
			Renderer.sprite = _resourceManager.GetSpriteFromFurnitureID(furnitureData.ID);
			// The foreground sprite is loaded only when the data asks for it; otherwise the
			// foreground renderer keeps whatever sprite it already had.
			if (furnitureData.UsesForegroundRenderer) { _foregroundRenderer.sprite = _resourceManager.GetForegroundSpriteFromFurnitureID(furnitureData.ID); }
		}

		private void Update()
		{
			base.Update();
			if (_foregroundRenderer != null)
			{
				Vector2 bottomCenter = new Vector2(this.transform.position.x, this.transform.position.y - _foregroundRenderer.bounds.extents.y);
				// Points lower and further left get a higher order. At position (2, 3) with
				// extents.y 0.5, the bottom is (2, 2.5), giving -2500 - 200 + 2 = -2698.
				_foregroundRenderer.sortingOrder = -(int)(bottomCenter.y * 1000) - (int)(bottomCenter.x * 100) + 2;
			}
		}

		public override void SetRendererTint(Color color)
		{
			base.SetRendererTint(color);
			if (_foregroundRenderer != null) { _foregroundRenderer.color = color; }
		}

		public override void ResetRendererTint()
		{
			base.ResetRendererTint();
			if (_foregroundRenderer != null) { _foregroundRenderer.color = Color.white; }
		}
	}
}
