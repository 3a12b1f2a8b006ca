/*
 * Displays one saved account on a card and reports taps on it. Awake caches the card's Text
 * children by name, PopulateFields fills them from a UserData record, and the nested Factory
 * creates a card and populates it in one call. The Level, CreatedOn and UpdatedOn properties read
 * and write the cached Text components directly, so they only work once Awake has run.
 */
using CatCafe.Data;
using CatCafe.Localization;
using Runaway.Extensions;
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace CatCafe.UI
{
    public class DeviceAccountCard : MonoBehaviour
    {
        public event EventHandler OnButtonTapped;
        public string AccountID { get; private set; }

        public string Level { get { return _levelText.text; } set { _levelText.text = value; } }
        public string CreatedOn { get { return _createdOnText.text; } set { _createdOnText.text = value; } }
        public string UpdatedOn { get { return _updatedOnText.text; } set { _updatedOnText.text = value; } }

        public UserGame<CatCafePublicData> GameUserData { get; set; }

        #region Labels
        private const string GUEST_LOCALISATION_KEY = "GUEST_PASS_TITLE_1";
        #endregion

        #region Private Properties
        Text _nameText = null;
        LocalizedText _localizedNameText = null;
        Text _levelText = null;
        Text _createdOnText = null;
        Text _updatedOnText = null;
        #endregion

        #region Unity methods

        // Use this for initialization
        private void Awake()
        {
            _nameText = transform.SearchForNamedChild<Text>("Name");
            _localizedNameText = _nameText.GetComponent<LocalizedText>();
            _levelText = transform.SearchForNamedChild<Text>("Level");
            _createdOnText = transform.SearchForNamedChild<Text>("CreatedOn");
            _updatedOnText = transform.SearchForNamedChild<Text>("UpdatedOn");
        }
        #endregion

        #region Public / Private Methods
        /// <summary>
        /// The localisation key is applied before the id is appended, so the suffix follows
        /// whatever text the localisation step leaves in the label; for example, id 42 adds " -
        /// 42".
        /// </summary>
        public void PopulateFields(UserData<CatCafePublicData> userData)
        {
            _localizedNameText.SetKeyAndUpdate(GUEST_LOCALISATION_KEY);
            _nameText.text += " - " + userData.userGame.id;

            // Both timestamps are Unix epoch values converted to local time and formatted as
            // day-month-year strings.
            CreatedOn = userData.userGame.created_on.FromUnixEpochToLocal().ConvertDateTimeToDDMMYY();
            UpdatedOn = userData.userGame.updated_on.FromUnixEpochToLocal().ConvertDateTimeToDDMMYY();

            AccountID = userData.userAccount.account_id;
            GameUserData = userData.userGame;
            // Reads the level from the stored game data, so GameUserData must be assigned on the
            // line before.
            Level = GameUserData.@public.level.ToString();
        }

        public void ButtonTapped()
        {
            OnButtonTapped?.Invoke(this, new EventArgs());
        }
        #endregion

        #region Nested Types

        public class Factory : Factory<DeviceAccountCard>
        {
            public DeviceAccountCard Create(UserData<CatCafePublicData> userData)
            {
                var deviceAccountCard = base.Create();
                deviceAccountCard.PopulateFields(userData);
                return deviceAccountCard;
            }
        }
        #endregion
    }
}
