/*
 * Builds the in-game event's reward track as a vertical list of Milestone clones, one per tier
 * reward of the active event. Awake takes the first child Milestone as an inactive template and
 * loads the basket and furniture icons. Start, and any later Refresh call, rebuilds the list.
 * Refresh chooses each tier's reward string, image and fill state from IGEventManager, and
 * milestone clicks are relayed through OnChildMilestoneClicked.
 */
using System.Collections.Generic;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using CatCafe.UI;
using CatCafe.UIControllers;
using DG.Tweening;
using Runaway.Extensions;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI.InGameEvent
{
	public class EventProgressBar : MonoBehaviour
	{
		public float NormalMilestoneHeight;

		public List<Milestone> Milestones;

		private Milestone _milestoneSample;

		private IGEventManager _igEventManager;

		private InputBlockerManager _inputBlockerManager;

		private AudioManager _audioManager;

		private ResourceManager _resourceManager;

		private DataManager _dataManager;

		private WorldManager _worldManager;

		private Sprite _basketSprite;

		private Sprite _itemSprite;

		private Color _barColour;

		public EventProgressBar.ChildMilestoneClickedHandler OnChildMilestoneClicked;

		[Inject]
		private void Initialize(IGEventManager IGEventManager, InputBlockerManager inputBlockerManager, AudioManager audioManager, ResourceManager resourceManager, DataManager dataManager, WorldManager worldManager)
		{
			this._igEventManager = IGEventManager;
			this._inputBlockerManager = inputBlockerManager;
			this._audioManager = audioManager;
			this._resourceManager = resourceManager;
			this._dataManager = dataManager;
			this._worldManager = worldManager;
			// Subscribing the empty handler keeps OnChildMilestoneClicked non-null, since
			// HandleMilestoneClicked invokes it without a check.
			this.OnChildMilestoneClicked += this.HandleChildMilestoneClicked;
		}

		public void HandleChildMilestoneClicked(Milestone milestone)
		{
		}

		private void Awake()
		{
			this.GetReferences();
		}

		private void GetReferences()
		{
			this.Milestones = new List<Milestone>();
			this._milestoneSample = base.GetComponentInChildren<Milestone>();
			// Height of one row including the layout spacing; a template 120 tall with spacing 10
			// gives 130.
			this.NormalMilestoneHeight = this._milestoneSample.GetComponent<RectTransform>().sizeDelta.y +
			                             base.GetComponent<VerticalLayoutGroup>().spacing;
			// The template stays hidden and only its clones are shown. The sprite loads below rely
			// on the injected ResourceManager already being set.
			this._milestoneSample.gameObject.SetActive(false);
			this._basketSprite =
				this._resourceManager.GetSpriteFromEnum(IconSpriteType.DeliveryQueueEmpty);
			this._itemSprite = this._resourceManager.GetSpriteFromEnum(IconSpriteType.FurnitureIcon);
		}

		private void Start()
		{
			this.Refresh();
		}

		public void Refresh()
		{
			IGEventData activeIGEvent = this._igEventManager.ActiveIGEvent;
			this._barColour = activeIGEvent.PrimaryColour;
			int currentRewardTier = this._igEventManager.GetCurrentRewardTier();
			foreach (Milestone milestone in this.Milestones)
			{
				// Old clones are unsubscribed and destroyed first, so repeated Refresh calls do
				// not keep earlier milestones or their click handlers in the list.
				milestone.OnMilestoneClicked -= this.HandleMilestoneClicked;
				UnityEngine.Object.Destroy(milestone.gameObject);
			}

			this.Milestones.Clear();
			for (int i = 0; i < activeIGEvent.TierRewards.Count; i++)
			{
				Milestone newMilestone =
					UnityEngine.Object.Instantiate<Milestone>(this._milestoneSample, base.transform, true);
				string tierReward = activeIGEvent.TierRewards[i];
				newMilestone.Setup(tierReward, i, this._barColour);
				bool useReplacementReward = false;
				bool useSecondaryReplacementReward = false;
				string replacementReward = string.Empty;
				string secondaryReplacementReward = string.Empty;
				// "FURN" is checked before "CAT", so a reward string containing both takes the
				// furniture branch.
				if (tierReward.Contains("FURN"))
				{
					useReplacementReward = (this._igEventManager.NumCompletions > 0);
					replacementReward = this._igEventManager.ActiveIGEvent.ReplacementReward;
				}
				else if (tierReward.Contains("CAT"))
				{
					replacementReward = this._igEventManager.ActiveIGEvent.ReplacementReward;
					secondaryReplacementReward = this._igEventManager.ActiveIGEvent.SecondaryReplacementReward;
					if (this._igEventManager.PlayerAlreadyOwnedT6Reward())
					{
						useSecondaryReplacementReward = true;
					}

					useReplacementReward = (this._igEventManager.NumCompletions > 0);
				}

				// Each Setup call overwrites the reward string, so when both flags are true the
				// primary replacement, applied last, wins. A CAT tier with the owned-reward check
				// true and NumCompletions 2 ends with ReplacementReward; with NumCompletions 0 it
				// gets SecondaryReplacementReward.
				if (useSecondaryReplacementReward)
				{
					newMilestone.Setup(secondaryReplacementReward, i, this._barColour);
				}

				if (useReplacementReward)
				{
					newMilestone.Setup(replacementReward, i, this._barColour);
				}

				newMilestone.Initialize(this._inputBlockerManager, this._audioManager);
				// Runs after the replacement is chosen, so the icon matches the final reward
				// string.
				this.UpdateMilestoneImage(newMilestone);
				newMilestone.OnMilestoneClicked += this.HandleMilestoneClicked;
				this.Milestones.Add(newMilestone);
			}

			for (int j = 0; j < this.Milestones.Count; j++)
			{
				// With a single tier, the same milestone gets both the first and the last styling.
				if (j == 0)
				{
					this.Milestones[j].SetAsFirstMilestone();
				}

				if (j == this.Milestones.Count - 1)
				{
					this.Milestones[j].SetAsLastMilestone();
				}

				// Tiers the player can receive are filled and then marked claimed or claimable;
				// the current tier shows partial progress, and any other tier is left empty.
				if (this._igEventManager.CanPlayerReceiveReward(j))
				{
					this.Milestones[j].Fill();
					if (this._igEventManager.HasPlayerUnlockedReward(j))
					{
						this.Milestones[j].MarkClaimed();
					}
					else
					{
						this.Milestones[j].MarkClaimable();
					}
				}
				else if (j == currentRewardTier)
				{
					this.Milestones[j].MarkUnclaimable();
					this.Milestones[j].SetFillAmount(this._igEventManager.GetCurrentTierProgress());
				}
				else
				{
					this.Milestones[j].MarkUnclaimable();
					this.Milestones[j].SetFillAmount(0f);
				}
			}
		}

		private void UpdateMilestoneImage(Milestone milestone)
		{
			// Only FURN and BASK rewards get an icon here; any other reward keeps the template's
			// front sprite.
			if (milestone.RewardString.Contains("FURN"))
			{
				milestone.SetRewardImage(this._itemSprite);
				return;
			}

			if (milestone.RewardString.Contains("BASK"))
			{
				milestone.SetRewardImage(this._basketSprite);
			}
		}

		public void HandleMilestoneClicked(Milestone milestone)
		{
			this.OnChildMilestoneClicked(milestone);
		}

		public delegate void ChildMilestoneClickedHandler(Milestone milestone);
	}
}
