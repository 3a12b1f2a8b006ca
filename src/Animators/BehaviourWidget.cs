/*
 * Shows or hides a widget's GameObject while respecting furniture mode, snapshot mode and a
 * disable flag, and can fade it, peek it or make it follow a Spine bone. WantsToShow records the
 * last requested visibility. Entering either mode hides the widget without forgetting that
 * request, and leaving the mode restores it. Initialize must run through injection before TryShow,
 * the mode handlers or OnDestroy, because they use the injected managers. Fade, peek and follow
 * each stop their own previous coroutine before starting a new one.
 */
using System;
using System.Collections;
using CatCafe.Managers;
using Spine;
using UnityEngine;
using Zenject;

namespace CatCafe.Animators
{
    public partial class BehaviourWidget : MonoBehaviour, IRenderer
    {
        /// <summary>
        /// The visibility last requested through TryShow, ForceShow or Hide, reapplied when
        /// furniture or snapshot mode ends.
        /// </summary>
        public bool WantsToShow;
        public readonly Color DefaultTint = Color.white;

        protected bool _widgetIsActive;
        protected bool _widgetIsDisabled;
        protected const float WIDGET_FADE_IN_SPEED = 1.2f;
        protected const float WIDGET_FADE_OUT_SPEED = 0.6f;

        protected float _widgetDisplayCooldown;

        private Coroutine _widgetFadeCoroutine;
        private Coroutine _peekCoroutine;
        private Coroutine _followBoneCoroutine;

        protected FurnitureManager _furnitureManager;
        protected SnapshotModeUIController _snapshotModeUIController;

        [Inject]
        public void Initialize(FurnitureManager furnitureManager, SnapshotModeUIController snapshotModeManager)
        {
            _furnitureManager = furnitureManager;

            _snapshotModeUIController = snapshotModeManager;

            // Each subscription here is removed in OnDestroy; without that the managers would keep
            // calling into a destroyed widget.
            _furnitureManager.OnFurnitureModeSet += HandleFurnitureModeSet;
            _snapshotModeUIController.OnShown += HandleSnapshotModeEntered;
            _snapshotModeUIController.OnHidden += HandleSnapshotModeExited;
        }

        public virtual void HandleFurnitureModeSet(bool furnitureModeSet)
        {
            if (furnitureModeSet)
            {
                SetDisplayWidget(false);
            }
            else
            {
                // Leaving furniture mode restores the remembered request rather than forcing the
                // widget on.
                SetDisplayWidget(WantsToShow);
            }
        }

        public virtual void HandleSnapshotModeEntered(object sender, EventArgs e)
        {
            SetDisplayWidget(false);
        }

        public virtual void HandleSnapshotModeExited(object sender, EventArgs e)
        {
            SetDisplayWidget(WantsToShow);
        }

        public void Hide()
        {
            WantsToShow = false;
            SetDisplayWidget(false);
        }

        public void TryShow()
        {
            // The request is recorded even when it is suppressed below, so the widget appears once
            // the blocking mode ends.
            WantsToShow = true;
            if (_furnitureManager.IsFurnitureModeActive() || 
                _snapshotModeUIController.IsShowing || 
                _widgetIsDisabled)
            {
                return;
            }

            SetDisplayWidget(true);
        }

        public void ForceShow()
        {
            // Unlike TryShow, this ignores furniture mode, snapshot mode and the disable flag.
            WantsToShow = true;
            SetDisplayWidget(true);
        }

        protected virtual void SetDisplayWidget(bool active)
        {
            // Deactivating the GameObject also stops every coroutine running on this component,
            // including bone following.
            gameObject.SetActive(active);
        }

        public void SetWidgetDisabled(bool disabled)
        {
            if (disabled)
            {
                // Disabling hides the widget at once; re-enabling only clears the flag and leaves
                // it hidden until something shows it again.
                SetDisplayWidget(false);
            }

            _widgetIsDisabled = disabled;
        }

        public void SetWidgetActive(bool active)
        {
            _widgetIsActive = active;

            // Any running fade or peek is stopped so it cannot later override the state set here.
            if (_widgetFadeCoroutine != null)
            {
                StopCoroutine(_widgetFadeCoroutine);
            }

            if (_peekCoroutine != null)
            {
                StopCoroutine(_peekCoroutine);
            }

            SetDisplayWidget(active);
        }

        public void BeginFadeWidget(bool fadingIn)
        {
            if (_widgetFadeCoroutine != null)
            {
                StopCoroutine(_widgetFadeCoroutine);
            }

            _widgetFadeCoroutine = StartCoroutine(FadeWidget(fadingIn));
        }

        public void PeekAtWidget(float duration)
        {
            if (_peekCoroutine != null)
            {
                StopCoroutine(_peekCoroutine);
            }

            // Both fields hold the peek coroutine, so a later BeginFadeWidget also stops it.
            _peekCoroutine = _widgetFadeCoroutine = StartCoroutine(PeekAtWidgetRoutine(duration));
        }

        public void StartFollowBehaviour(Behaviours.BehaviourBase behaviour, Bone bone, Vector2 followerOffset)
        {
            if (_followBoneCoroutine != null)
            {
                StopCoroutine(_followBoneCoroutine);
            }

            // StartCoroutine needs an active caller; if this widget's object is inactive,
            // following simply stops.
            if (gameObject.activeInHierarchy)
            {
                _followBoneCoroutine = StartCoroutine(FollowBehaviour(behaviour, bone, followerOffset));
            }
        }

        private IEnumerator FollowBehaviour(Behaviours.BehaviourBase behaviour, Bone bone, Vector2 followerOffset)
        {
            while (true)
            {
                // Bone world coordinates are in the skeleton's space, so they are converted
                // through the behaviour's transform. For example, a bone at (1, 2) on an
                // unrotated, unscaled behaviour at (10, 0) gives (11, 2), and an offset of (0,
                // 0.5) places the widget at (11, 2.5).
                var progressIconPos = (Vector2) behaviour.transform.TransformPoint(new Vector2(bone.WorldX, bone.WorldY));
                transform.position = progressIconPos + followerOffset;
                // Resumes next frame; the loop ends only when the coroutine is stopped or the
                // object is deactivated.
                yield return 0;
            }
        }

        public void OnDestroy()
        {
            _furnitureManager.OnFurnitureModeSet -= HandleFurnitureModeSet;
            _snapshotModeUIController.OnShown -= HandleSnapshotModeEntered;
            _snapshotModeUIController.OnHidden -= HandleSnapshotModeExited;
        }

        protected Color _currentColor = Color.white;

        public void SetRendererTint(Color color)
        {
            // Only stores the colour; nothing here applies it to a renderer.
            _currentColor = color;
        }

        public void ResetRendererTint()
        {
            _currentColor = DefaultTint;
        }
    }
}
