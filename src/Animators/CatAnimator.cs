/*
 * Drives a cat's Spine skeleton. SetupAnimator fills the mode-to-pose, pose-to-tick and no-blink
 * tables, sets crossfades, applies the skin, finds the head and left-ear renderers, and starts the
 * cat in Idle with a blink loop. SetPersonalityAnimations then rewrites the floor-sitting,
 * sleeping and walking pose lists and appends personality ticks to the sitting poses' tick lists,
 * so SetupAnimator must run before it. Each pose change made through SetMode or
 * PlayAnimationAndGetDuration checks the no-blink list and stops or restarts the blink coroutine.
 * Each Tick can re-sort the head and ear renderers from the cat's position.
 */
namespace CatCafe.Animators {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using CatCafe.Data;
	using CatCafe.Enums;
	using Random = UnityEngine.Random;

	public class CatAnimator : AnimatorBase {

		/// <summary>
		/// These are draw-order offsets added on top of the position-based order: head 2 and left
		/// ear 1, so at the same coordinate the head sorts above the ear.
		/// ResetRendererSortingOrders copies them into the public offset fields.
		/// </summary>
		readonly int HEADER_RENDERER_OFFSET_DEFAULT = 2;
		readonly int L_EAR_RENDERER_OFFSET_DEFAULT = 1;

		public int HeadRendererOffset;
		public int LEarRendererOffset;
		public string LastAnimation;
		public MeshRenderer HeadRenderer;
		public MeshRenderer LEarRenderer;

		/// <summary>
		/// Seconds between blinks are drawn from this range and re-rolled after every blink.
		/// </summary>
		float _blinkPeriodMin = 2f;
		float _blinkPeriodMax = 6f;

		/// <summary>
		/// Animations during which the blink loop is stopped, matched by exact name in
		/// UpdateBlinkCoroutine.
		/// </summary>
		List<string> _dontBlinkAnimations;
		Coroutine _blinkCoroutine;

		public virtual void SetupAnimator(string skinName) {

			_modesToPoses = new Dictionary<AnimationMode, string[]> {
				{ AnimationMode.Walking, new string[] { "Walk" } },
				{ AnimationMode.Running, new string[] { "Run" } },
				{ AnimationMode.Idle, new string[] { "Idle" } },
				{ AnimationMode.Sitting_Floor, new string[] { "Sit_Idle", "Sit_Lazy", "Sit_Lick_Hand", "Sit_Low", "Sit_Roast", "Sit_Bottom", "Sit_Lick_Leg", "Sit_Retard_Lick" } },
				{ AnimationMode.Sitting_Couch, new string[] { "Chair_Sit_Idle" } },
				{ AnimationMode.Scratching, new string[] { "INT_Scratch_Pole" } },
				{ AnimationMode.Unsure, new string[] { "Idle" } },
				{ AnimationMode.Sleeping, new string[] { "Sleep_A", "Sleep_B", "Sleep_Back", "Sleep_Tucked", "Sleep_Idle", "Sleep_Sexy" } },
				{ AnimationMode.Hiding, new string[] { "Sleep_Sexy", "Sleep_Extreme" } },
				{ AnimationMode.Sneaking, new string[] { "Sneak" } },
				{ AnimationMode.Jumping_Up, new string[] { "Jump_Up" } },
				{ AnimationMode.Jumping_Down, new string[] { "Jump_Down" } },
				{ AnimationMode.Dragging, new string[] { "Drag" } },
				{ AnimationMode.Carrying, new string[] { "Stand_Hold_Walk" } },
				{ AnimationMode.Sad , new string[] { "Idle_Sad" } }
			};

			// Poses without an entry here are skipped by AddTickToMode and get no personality
			// ticks.
			_posesToTicks = new Dictionary<string, List<string>> {
				{ "Idle", new List<string>() { "Stretch" } },
				{ "Sit_Idle", new List<string>() { "Sit_Idle_Tick" } },
				{ "Sit_Lazy", new List<string>() { "Sit_Lazy_Tick", "Sit_Lazy_Tick_2" } },
				{ "Sit_Lick_Hand", new List<string>() { "Sit_Lick_Hand_Tick", "Sit_Lick_Hand_Tick_2" } },
				{ "Sit_Lick_Leg", new List<string>() { "Sit_Lick_Leg_Tick" } },
				{ "Sit_Low", new List<string>() { "Sit_Low_Tick" } },
				{ "Sit_Roast", new List<string>() { "Sit_Roast_Tick" } },
				{ "Sit_Bottom", new List<string>() { "Sit_Bottom_Tick" } },
				{ "Sit_Retard_Lick", new List<string>() { "Sit_Retard_Lick_Tick" } },
				{ "Chair_Sit_Idle", new List<string>() { "Chair_Sit_Idle_Tick", "Chair_Sit_Knead" } }
			};

			_dontBlinkAnimations = new List<string>() {
				"Chair_Sit_Knead",
				"Floor_Hold_Sleep",
				"INT_Clock",
				"INT_Hamburger_Sleep",
				"INT_Scratch_Pole",
				"Sit_Knead",
				"Sit_Lazy_Tick_2",
				"Sit_Lick_Hand",
				"Sit_Lick_Hand_Tick",
				"Sit_Lick_Hand_Tick_2",
				"Sit_Lick_Leg",
				"Sit_Retard_Lick",
				"Sit_Roast",
				"Sit_Roast_Tick",
				"Sleep_A",
				"Sleep_B",
				"Sleep_Back",
				"Stand_Hold_Sleep",
				"Stand_Pat",
				"Stand_Pat_2",
				"Stand_Pat_Post"
			};

			_ticksToDurations = new Dictionary<string, float>() {
				{ "Pers_Friendly", 2 },
				{ "Pers_Capricious", 5.74f },
				{ "Pers_Curious", 3.9f },
			};

			// Cats use no pre-animations, so this table stays empty.
			_modesToPres = new Dictionary<AnimationMode, string[]>();

			// SkeletonAnimation must be found first, because SetupAnimationStateData and SetSkin
			// both read its skeleton.
			SkeletonAnimation = GetComponentInChildren<Spine.Unity.SkeletonAnimation>();
			_animationState = SkeletonAnimation.AnimationState;
			SetupAnimationStateData();

			// Fallback base renderer, kept if no child renderer below is named "0".
			BaseRenderer = GetComponentInChildren<MeshRenderer>();

			SkeletonAnimation.Skeleton.SetSkin(skinName);

			// Child renderers are matched by object name: "0" is the base, "1" the left ear and
			// "2" the head. Other names are ignored, and a missing name leaves its field
			// unchanged.
			var renderers = GetComponentsInChildren<MeshRenderer>();
			foreach (var renderer in renderers) {
				switch (renderer.name) {
				case "0":
					BaseRenderer = renderer;
					break;
				case "1":
					LEarRenderer = renderer;
					break;
				case "2":
					HeadRenderer = renderer;
					break;
				}
			}

			ResetRendererSortingOrders();

			SetMode(AnimationMode.Idle);

			// SetMode above may already have started the blink loop through UpdateBlinkCoroutine,
			// and this null check stops a second loop from running beside it.
			if (_blinkCoroutine == null)
				_blinkCoroutine = StartCoroutine(BlinkCoroutine());

			ReadyForStartup();
		}

		/// <summary>
		/// Replaces the floor-sitting, sleeping and walking pose lists with the poses the flags
		/// enable, in the order written here. With no sitting or sleeping flags set, those modes
		/// get empty arrays, while walking keeps "Walk". The method indexes _modesToPoses, and
		/// AddTickToMode edits the _posesToTicks lists built in SetupAnimator, so SetupAnimator has
		/// to run first.
		/// </summary>
		public void SetPersonalityAnimations(PersonalityAnimationsData animationsData) {
			var sittingFloorAnimations = new List<string>();
			if (animationsData.Sit_Bottom)
				sittingFloorAnimations.Add("Sit_Bottom");
			if (animationsData.Sit_Idle)
				sittingFloorAnimations.Add("Sit_Idle");
			if (animationsData.Sit_Lazy)
				sittingFloorAnimations.Add("Sit_Lazy");
			if (animationsData.Sit_Lick_Hand)
				sittingFloorAnimations.Add("Sit_Lick_Hand");
			if (animationsData.Sit_Lick_Leg)
				sittingFloorAnimations.Add("Sit_Lick_Leg");
			if (animationsData.Sit_Low)
				sittingFloorAnimations.Add("Sit_Low");
			if (animationsData.Sit_retard_Lick)
				sittingFloorAnimations.Add("Sit_Retard_Lick");
			if (animationsData.Sit_Roast)
				sittingFloorAnimations.Add("Sit_Roast");
			if (animationsData.Pers_Assertive)
				sittingFloorAnimations.Add("Pers_Assertive");
			if (animationsData.Pers_Gentle)
				sittingFloorAnimations.Add("Pers_Gentle");
			_modesToPoses[AnimationMode.Sitting_Floor] = sittingFloorAnimations.ToArray();

			var sleepingAnims = new List<string>();
			if (animationsData.Sleep_A)
				sleepingAnims.Add("Sleep_A");
			if (animationsData.Sleep_B)
				sleepingAnims.Add("Sleep_B");
			if (animationsData.Sleep_Back)
				sleepingAnims.Add("Sleep_Back");
			if (animationsData.Sleep_Extreme)
				sleepingAnims.Add("Sleep_Extreme");
			if (animationsData.Sleep_Idle)
				sleepingAnims.Add("Sleep_Idle");
			if (animationsData.Sleep_Sexy)
				sleepingAnims.Add("Sleep_Sexy");
			if (animationsData.Sleep_Tucked)
				sleepingAnims.Add("Sleep_Tucked");
			if (animationsData.Pers_Chill)
				sleepingAnims.Add("Pers_Chill");
			if (animationsData.Pers_Cuddly)
				sleepingAnims.Add("Pers_Cuddly");
			if (animationsData.Pers_Shy)
				sleepingAnims.Add("Pers_Shy");
			_modesToPoses[AnimationMode.Sleeping] = sleepingAnims.ToArray();

			var walkingAnims = new List<string>();
			walkingAnims.Add("Walk");
			if (animationsData.Pers_Adventurous)
				walkingAnims.Add("Pers_Adventerous");
			_modesToPoses[AnimationMode.Walking] = walkingAnims.ToArray();

			const AnimationMode SIT_MODE = AnimationMode.Sitting_Floor;

			// Ticks are added after the sitting array is replaced, so they reach only the sitting
			// poses this cat has. For example, with only Sit_Idle enabled and Pers_Friendly set,
			// the ticks for "Sit_Idle" become Sit_Idle_Tick and Pers_Friendly.
			if (animationsData.Pers_Friendly) {
				AddTickToMode("Pers_Friendly", SIT_MODE);
			}

			if (animationsData.Pers_Capricious) {
				AddTickToMode("Pers_Capricious", SIT_MODE);
			}

			if (animationsData.Pers_Curious) {
				AddTickToMode("Pers_Curious", SIT_MODE);
			}

			if (animationsData.Pers_Smart)
				AddTickToMode("Pers_Smart", SIT_MODE);

			if (animationsData.Pers_Sleepy)
				AddTickToMode("Pers_Sleepy", SIT_MODE);
		}

		/// <summary>
		/// Skips poses in the mode that have no entry in _posesToTicks, such as sitting
		/// poses named "Pers_Assertive" or "Pers_Gentle". Calling twice adds the tick twice.
		/// </summary>
		void AddTickToMode(string tickName, AnimationMode mode) {
			foreach (var pose in _modesToPoses[mode]) {
				List<string> ticks;
				if (_posesToTicks.TryGetValue(pose, out ticks))
					ticks.Add(tickName);
			}
		}

		public override void GameStarted() {
			base.GameStarted();

			// Restarts the blink loop with a fresh random delay and stops any loop already
			// running, so two loops never overlap.
			if (_blinkCoroutine != null)
				StopCoroutine(_blinkCoroutine);

			_blinkCoroutine = StartCoroutine ("BlinkCoroutine");
		}

		public override float PlayAnimationAndGetDuration(string animation) {
			// Blinking is updated before the animation starts, so a no-blink animation halts the
			// loop before any blink can fire during it.
			UpdateBlinkCoroutine(animation);
			return base.PlayAnimationAndGetDuration(animation);
		}

		public override void SetMode(AnimationMode mode) {
			base.SetMode(mode);

			// Checks _pose as base.SetMode chose it, so the test applies to the pose picked for
			// the mode rather than to the mode.
			UpdateBlinkCoroutine(_pose);
		}

		void UpdateBlinkCoroutine(string animation) {
			if (_dontBlinkAnimations != null) {
				// The loop stops on entering a no-blink animation, and a new loop starts on
				// leaving one; that new loop waits a fresh 2 to 6 seconds before its first blink.
				var mustStop = _dontBlinkAnimations.Contains(animation);
				if (mustStop) {
					if (_blinkCoroutine != null) {
						StopCoroutine(_blinkCoroutine);
						_blinkCoroutine = null;
					}
				} else {
					if (_blinkCoroutine == null)
						_blinkCoroutine = StartCoroutine("BlinkCoroutine");
				}
			}
		}

		/// <summary>
		/// Applies the layer to every child renderer, head and ear included, without calling the
		/// base version.
		/// </summary>
		public override void SetSortingLayer(string sortingLayer) {
			var renderers = GetComponentsInChildren<MeshRenderer>();
			foreach (var renderer in renderers) {
				renderer.sortingLayerName = sortingLayer;
			}
		}

		public override void Tick() {
			base.Tick();

			// Head and ear orders follow the cat each tick only while this flag is set.
			if (ShouldUpdateRendererSortingOrder) {
				UpdateRendererSortingOrders();
			}
		}

		public override void ResetRendererSortingOrders() {
			base.ResetRendererSortingOrders();
			HeadRendererOffset = HEADER_RENDERER_OFFSET_DEFAULT;
			LEarRendererOffset = L_EAR_RENDERER_OFFSET_DEFAULT;
		}

		void SetupAnimationStateData() {
			_animationStateData = new Spine.AnimationStateData(SkeletonAnimation.Skeleton.Data);

			// Adjust transition timings
			_animationStateData.DefaultMix = 0.1f;

			// Cats can go directly from lying to standing without first playing the idle pickup animation
			_animationStateData.SetMix("Idle", "Floor_Hold_Pick_Up", 0f);
			_animationStateData.SetMix("Walk", "Floor_Hold_Pick_Up", 0f);
			_animationStateData.SetMix("Idle", "Stand_Hold_Pick_Up", 0f);
			_animationStateData.SetMix("Walk", "Stand_Hold_Pick_Up", 0f);

			// Cats can go directly from standing to lying without first playing the idle pickup animation
			_animationStateData.SetMix("Floor_Hold_Pick_Up", "Idle", 0f);
			_animationStateData.SetMix("Floor_Hold_Pick_Up", "Walk", 0f);
			_animationStateData.SetMix("Stand_Hold_Pick_Up", "Idle", 0f);
			_animationStateData.SetMix("Stand_Hold_Pick_Up", "Walk", 0f);
		}

		/// <summary>
		/// The loop runs once per frame with no exit of its own and ends only when StopCoroutine
		/// halts it.
		/// </summary>
		IEnumerator BlinkCoroutine() {
			float timeUntilNextBlink = Random.Range(_blinkPeriodMin, _blinkPeriodMax);

			while (true) {
				if (timeUntilNextBlink <= 0) {
					// Plays the blink once on track 1, so it layers over the body pose on track 0
					// instead of replacing it.
					_animationState.SetAnimation(1, "Blink_Normal", false);
					timeUntilNextBlink = Random.Range(_blinkPeriodMin, _blinkPeriodMax);
				} else {
					// For example, a roll of 3 seconds at 60 frames per second counts down for
					// about 180 frames before the blink.
					timeUntilNextBlink -= Time.deltaTime;
				}
				yield return 0;
			}
		}

		public override void UpdateRendererSortingOrders() {
			base.UpdateRendererSortingOrders();

			// Sorting uses ReferenceBehaviour's position when it is set and the cat's own position
			// otherwise.
			var referenceTransform = ReferenceBehaviour == null ? transform : ReferenceBehaviour.transform;

			if (HeadRenderer != null) {
				HeadRenderer.sortingOrder = CalculateSortingOrderFromCoordinate(referenceTransform.position);
				// For example, if the coordinate gives 100 and _sortingLayerOffset is 0, the head
				// gets 102 and the left ear 101.
				HeadRenderer.sortingOrder += HeadRendererOffset + _sortingLayerOffset;
			}

			if (LEarRenderer != null) {
				LEarRenderer.sortingOrder = CalculateSortingOrderFromCoordinate(referenceTransform.position);
				LEarRenderer.sortingOrder += LEarRendererOffset + _sortingLayerOffset;
			}
		}
	}
}
