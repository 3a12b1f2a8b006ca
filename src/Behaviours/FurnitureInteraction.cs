/*
 * Marks a point on a piece of furniture where a character interacts. The nested Factory builds a
 * point from a furniture instance: it takes the interaction type from the furniture's data,
 * parents the point to the furniture and places it by type. A debug cross turns red each frame
 * while Occupied is set and white otherwise.
 */
namespace CatCafe.Behaviours {
	using UnityEngine;
	using CatCafe.Data;
	using CatCafe.Enums;
	using CatCafe.Instances;
	using CatCafe.Managers;
	using Zenject;

	public class FurnitureInteraction : MonoBehaviour {
		public FurnitureInteractionType InteractionType;
		public bool Occupied;
		public FurnitureBehaviour FurnitureBehaviour;

		DebugCross _cross;

		public class Factory : Factory<FurnitureInteraction> {
			DataManager _dataManager;

			[Inject]
			void Initialize(DataManager dataManager) {
				_dataManager = dataManager;
			}

			/// <summary>
			/// Returns only the first point; for scratch furniture a second, mirrored point is also
			/// created and stays parented to the furniture.
			/// </summary>
			public FurnitureInteraction Create(FurnitureInstance furnitureInstance) {
				var furnitureBehaviour = furnitureInstance.Behaviour as FurnitureBehaviour;
				var playbackPoint = Create();
				var furnitureData = _dataManager.FurnitureDB.GetByID(furnitureInstance.ItemID);
				playbackPoint.InteractionType = furnitureData.InteractionTag;
				playbackPoint.transform.SetParent(furnitureBehaviour.transform);
				playbackPoint.FurnitureBehaviour = furnitureBehaviour;

				furnitureBehaviour.AI.Animator.GetRendererSize();

				// Seat and sleep types use fixed offsets below the furniture's origin, while the
				// other types read their offsets from the furniture data.
				switch(playbackPoint.InteractionType) {
				case FurnitureInteractionType.CustomerSit:
					playbackPoint.transform.localPosition = new Vector2(0, -0.57f);
					break;
				case FurnitureInteractionType.CustomerSit_Short:
					playbackPoint.transform.localPosition = new Vector2(0, -0.48f);
					break;
				case FurnitureInteractionType.CustomerSit_Tall:
					playbackPoint.transform.localPosition = new Vector2(0, -0.73f);
					break;
				case FurnitureInteractionType.Sleeping:
					playbackPoint.transform.localPosition = new Vector2(0, -0.15f);
					break;
				case FurnitureInteractionType.CatScratch:
					var otherScratchPoint = Create();
					otherScratchPoint.InteractionType = furnitureData.InteractionTag;
					otherScratchPoint.transform.SetParent(furnitureBehaviour.transform);
					otherScratchPoint.FurnitureBehaviour = furnitureBehaviour;

					// For example, offsets X 0.4 and Y 0.1 give points at (0.4, 0.1) and (-0.4,
					// 0.1), one on each side.
					playbackPoint.transform.localPosition = new Vector2(furnitureData.InteractionPointOffsetX, furnitureData.InteractionPointOffsetY);
					otherScratchPoint.transform.localPosition = new Vector2(-furnitureData.InteractionPointOffsetX, furnitureData.InteractionPointOffsetY);
					break;
				default:
					playbackPoint.transform.localPosition = new Vector2(furnitureData.InteractionPointOffsetX, furnitureData.InteractionPointOffsetY);
					break;
				}

				return playbackPoint;
			}
		}

		private void Awake() {
			_cross = GetComponent<DebugCross>();
		}

		private void Update() {
			if(Occupied) {
				_cross.Color = Color.red;
			}else {
				_cross.Color = Color.white;
			}
		}

		/// <summary>
		/// The switch has only a default case, so every interaction type returns Sleeping.
		/// </summary>
		public AnimationMode GetCatAnimationFromInteractionType(FurnitureInteractionType interactionType) {
			switch(interactionType) {
			default:
				return AnimationMode.Sleeping;
			}
		}
	}
}
