/*
 * Makes a price tag dangle from a target on a simple spring. SetTarget places the tag at an offset
 * from the target and starts a per-frame coroutine. Each frame that coroutine pulls the tag toward
 * its rest point, damps and clamps its motion, redraws the string between tag and anchor, and
 * tilts the tag by its vertical offset.
 */
using System.Collections;
using System.Collections.Generic;
using CatCafe.Animators;
using Runaway.Extensions;
using UnityEngine;
using Zenject;

namespace CatCafe.Behaviours
{
    public class PriceTag : MonoBehaviour
    {
        StringRenderer _stringRenderer;
        PriceTagRenderer _priceTagRenderer;

        Transform _targetTransform;
        Vector2 _priceTagOffset;
        Vector2 _targetAnchorOffset;

        /// <summary>
        /// Pulls beyond _distanceMax jump part of the way, _speed scales velocity into movement,
        /// and _damping keeps 70% of velocity per frame.
        /// </summary>
        float _distanceMax = 1.25f, _speed = 3f, _damping = 0.7f;
        float _baseRotation = 25f, _rotationMultiplier = 30f;

        public Transform TargetTransform { get; set; }
        public AnimatorBase TargetAnimator { get; set; }

        Vector2 _velocity;
        Vector2 _lastPosition;

        const float _stringLength = 0.5f;

        public void Awake()
        {
            _stringRenderer = transform.SearchForNamedChild<StringRenderer>("TagStringRenderer");
            _priceTagRenderer = transform.SearchForNamedChild<PriceTagRenderer>("PriceTagRenderer");
        }

        public void Start()
        {
        }

        public void SetText(string text)
        {
            _priceTagRenderer.SetLabelText(text);
        }

        public void SetTarget(Transform target, Vector2 offset, float length = _stringLength)
        {
            if(target == null)
            {
                // A null target stops the physics loop and leaves the previous target and offsets
                // as they were.
                StopAllCoroutines();
                return;
            }

            _targetAnchorOffset = offset;
            // The rest point sits length to the left of the anchor: default length 0.5 with offset
            // (0.2, 1) gives (-0.3, 1).
            _priceTagOffset = new Vector2(-length + offset.x, offset.y);

            _targetTransform = target;
            _priceTagRenderer.transform.position = _targetTransform.position + (Vector3)_priceTagOffset;

            _lastPosition = transform.position;

            StartCoroutine(RunTagPhysics());
        }

        IEnumerator RunTagPhysics()
        {
            while(true)
            {
                Vector2 end = (Vector2)_targetTransform.position + _priceTagOffset;
                Vector2 velocity = end - _lastPosition;

                float sqrD = velocity.magnitude;

                if (sqrD > _distanceMax)
                {
                    // For a gap beyond the limit the tag jumps by gap minus gap/limit: a gap of
                    // 2.5 with limit 1.25 moves it 2.5 - 2 = 0.5 toward the rest point.
                    float d = sqrD - sqrD / _distanceMax;

                    _priceTagRenderer.transform.position = Vector2.MoveTowards(_priceTagRenderer.transform.position, end, d);
                    _velocity += velocity * Time.deltaTime;
                    _velocity *= _damping;
                }
                else
                {
                    // Within range the pull grows with distance, so farther tags accelerate
                    // faster.
                    _velocity += (velocity + velocity * sqrD) * Time.deltaTime;
                    _velocity *= _damping;
                }

                Vector2 clampedPosition = ClampPosition((Vector2)_priceTagRenderer.transform.position + _velocity * _speed);
                _priceTagRenderer.transform.position = clampedPosition;

                _stringRenderer.UpdateString(_priceTagRenderer.transform.position, _targetTransform.transform.position + (Vector3)_targetAnchorOffset);

                // Tilt uses the current gap, not the smoothed velocity: a gap of 0.5 upward gives
                // 25 + 0.5*30 = 40 degrees.
                float z = _baseRotation + velocity.y * _rotationMultiplier;
                _priceTagRenderer.transform.rotation = Quaternion.Euler(0f, 0f, z);

                _lastPosition = _priceTagRenderer.transform.position;

                yield return null;
            }
        }

        Vector2 ClampPosition(Vector2 pos)
        {
            // Each axis is held to the range -1000 to 1000.
            if (pos.x > 1000)
            {
                pos.x = 1000;
            }
            else if (pos.x < -1000)
            {
                pos.x = -1000;
            }

            if (pos.y > 1000)
            {
                pos.y = 1000;
            }
            else if (pos.y < -1000)
            {
                pos.y = -1000;
            }

            return pos;
        }

        public class Factory : Factory<PriceTag>
        {

        }
    }
}
