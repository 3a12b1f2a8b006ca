/*
 * Holds one delivery slot's placeholder and drives the video-bonus child found beneath it. The
 * child is hidden in Awake and shown only while the bonus is active.
 */
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using CatCafe.Localization;
using CatCafe.Data;
using CatCafe.Enums;
using CatCafe.Instances;
using CatCafe.Managers;
using DG.Tweening;

namespace CatCafe.UI.Delivery {
    public class DeliverySlotPlaceHolder : MonoBehaviour {
        public class Factory : Zenject.Factory<DeliverySlotPlaceHolder> {
            /// <summary>
            /// The slot index is assigned only after the base Create has built the placeholder.
            /// </summary>
            public DeliverySlotPlaceHolder Create (int slot) {
                DeliverySlotPlaceHolder placeHolder = Create ();
                placeHolder.slot = slot;
                return placeHolder;
            }
        }


        public bool VideoBonusActive { get; private set; }
        DeliveryVideoBonus _deliveryVideoBonus;
        public int slot;


        void Awake () {
            _deliveryVideoBonus = GetComponentInChildren<DeliveryVideoBonus> ();
            _deliveryVideoBonus.gameObject.SetActive (false);
        }

        /// <summary>
        /// Keeps the flag and the child's visibility in step, so callers should toggle through here
        /// rather than on the child directly.
        /// </summary>
        public void SetVideoBonusActive (bool active) {
            VideoBonusActive = active;
            _deliveryVideoBonus.gameObject.SetActive (active);
        }

        public void SetCallbackRef (DeliveryVideoBonus.WatchButtonCallback callback) {
            _deliveryVideoBonus.WatchButtonCallbackHandler = callback;
        }
    }
}
