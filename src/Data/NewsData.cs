/*
 * Holds one news entry as Unity-serializable data: a date, an image string, an active flag, an
 * optional link button, and one NewsFieldsData block of title, body and button text per supported
 * language. Callers pick the block for a SystemLanguage through GetNewsFields, and can use
 * HasFieldsForLanguage to check that the block has a title and body before showing it. The date is
 * stored as the long DateProxy, and Date is rebuilt from it each time Unity finishes deserializing
 * the object.
 */
using CatCafe.Managers;
using System;
using UnityEngine;

namespace CatCafe.Data
{

    /// <summary>
    /// A data container for news entries.
    /// </summary>
    [System.Serializable]
    public class NewsData : ItemData, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Unity's serializer skips this field, so it is set only from DateProxy in
        /// OnAfterDeserialize.
        /// </summary>
        [NonSerialized]
        public DateTime Date;
        /// <summary>
        /// Serialized form of the date, handed to TimeManager.GetDateTimeFromUnixTimestamp after
        /// deserialization.
        /// </summary>
        public long DateProxy;
        public string Image;
        public bool IsActive;
        // Bool to determine whether the url button is active.
        public bool ButtonActive;
        // The url relevant to the linked button.
        public string ButtonURL;

        /// <summary>
        /// One block per language; any of these may be null, and GetNewsFields passes that null
        /// straight through to the caller.
        /// </summary>
        public NewsFieldsData English;
        public NewsFieldsData Spanish;
        public NewsFieldsData Japanese;
        public NewsFieldsData French;
        public NewsFieldsData Portugese;
        public NewsFieldsData Italian;
        public NewsFieldsData German;
        public NewsFieldsData ChineseSimplified;
        public NewsFieldsData ChineseTraditional;
        public NewsFieldsData Dutch;
        public NewsFieldsData Korean;
        public NewsFieldsData Vietnamese;
        public NewsFieldsData Russian;
        public NewsFieldsData Swedish;
        public NewsFieldsData Danish;
        public NewsFieldsData Finnish;
        public NewsFieldsData Norwegian;
        public NewsFieldsData Turkish;
        public NewsFieldsData Greek;
        public NewsFieldsData Indonesian;
        public NewsFieldsData Thai;

        /// <summary>
        /// Maps a SystemLanguage to its block; SystemLanguage.Portuguese is answered by the field
        /// Portugese. Any language without a case here, such as SystemLanguage.Arabic, gets null,
        /// as does a listed language whose block was never set.
        /// </summary>
        public NewsFieldsData GetNewsFields(SystemLanguage lang)
        {
            switch (lang)
            {
                case SystemLanguage.English:
                    return English;
                case SystemLanguage.Spanish:
                    return Spanish;
                case SystemLanguage.Japanese:
                    return Japanese;
                case SystemLanguage.French:
                    return French;
                case SystemLanguage.Portuguese:
                    return Portugese;
                case SystemLanguage.Italian:
                    return Italian;
                case SystemLanguage.German:
                    return German;
                case SystemLanguage.ChineseSimplified:
                    return ChineseSimplified;
                case SystemLanguage.ChineseTraditional:
                    return ChineseTraditional;
                case SystemLanguage.Dutch:
                    return Dutch;
                case SystemLanguage.Korean:
                    return Korean;
                case SystemLanguage.Vietnamese:
                    return Vietnamese;
                case SystemLanguage.Russian:
                    return Russian;
                case SystemLanguage.Swedish:
                    return Swedish;
                case SystemLanguage.Danish:
                    return Danish;
                case SystemLanguage.Finnish:
                    return Finnish;
                case SystemLanguage.Norwegian:
                    return Norwegian;
                case SystemLanguage.Turkish:
                    return Turkish;
                case SystemLanguage.Greek:
                    return Greek;
                case SystemLanguage.Indonesian:
                    return Indonesian;
                case SystemLanguage.Thai:
                    return Thai;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns true only when the block exists and both Title and Body are non-null; ButtonText
        /// is not checked. For example, an unlisted language returns false because GetNewsFields
        /// gives null.
        /// </summary>
        public bool HasFieldsForLanguage(SystemLanguage language)
        {
            NewsFieldsData fields = GetNewsFields(language);

            if (fields == null)
            {
                return false;
            }

            if (fields.Title == null || fields.Body == null)
            {
                return false;
            }

            return true;
        }

        public void OnAfterDeserialize()
        {
            Date = TimeManager.GetDateTimeFromUnixTimestamp(DateProxy);
        }

        /// <summary>
        /// Left empty, so Date is never copied back into DateProxy and only DateProxy decides what
        /// gets saved.
        /// </summary>
        public void OnBeforeSerialize()
        {

        }
    }

    /// <summary>
    /// A data container for a news entries fields.
    /// </summary>
    [System.Serializable]
    public class NewsFieldsData : ItemData
    {
        /// <summary>
        /// HasFieldsForLanguage requires Title and Body; ButtonText is optional there.
        /// </summary>
        public string Title;
        public string Body;
        public string ButtonText;
    }
}
