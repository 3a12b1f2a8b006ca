/*
 * Holds the data for a level-up modal: a level, a description and three reward slots, each a
 * sprite paired with a text. The first constructor fills every slot. The second passes a title and
 * description to the base and leaves every level and reward field null.
 */
using System;
using UnityEngine;

namespace CatCafe.UI
{
	public class LevelUpModalBase : ModalDialogueBase
	{
		public String Level;
		
		public String Description;
		
		/// <summary>
		/// Slot numbers follow the first constructor's parameter order: slot 1 is cash, slot 2 the
		/// earned item and slot 3 the unlocked extra type.
		/// </summary>
		public Sprite RewardSprite1;
		public String RewardDescription1;
		
		public Sprite RewardSprite2;
		public String RewardDescription2;
		
		public Sprite RewardSprite3;
		public String RewardDescription3;

		public LevelUpModalBase(
			String level, 
			String description,
			Sprite cashSprite, string cashAmountAndDescription,
			Sprite itemEarnedSprite, string itemEarnedName,
			Sprite extraTypeUnlocked, string extraTypeName,
			Enums.ModalDialogueType modalType,
			OnDialogueDismissedHandler onDialogueDismissed
		) : base(false, modalType, onDialogueDismissed) {
			Level = level;
			Description = description;
			
			RewardSprite1 = cashSprite;
			RewardDescription1 = cashAmountAndDescription;
			
			RewardSprite2 = itemEarnedSprite;
			RewardDescription2 = itemEarnedName;
			
			RewardSprite3 = extraTypeUnlocked;
			RewardDescription3 = extraTypeName;

			ModalType = modalType;
			OnDialogueDismissed = onDialogueDismissed;
		}

		public LevelUpModalBase(
			string title, string description, bool canDeny,
			Enums.ModalDialogueType modalType,
			OnDialogueDismissedHandler onDialogueDismissed
		) : base(title, description, canDeny, modalType, onDialogueDismissed)
		{

        }
	}
}
