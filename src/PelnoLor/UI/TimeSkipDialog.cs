/*
 * Offers to skip a room or observation wait for a price. Setup stores the type and price, sets the
 * explanatory text, the price label and the currency icon, then opens the dialog. Pressing
 * btn_Skip either shows a not-enough dialog or charges the price, raises BoughtTimeSkip and
 * closes.
 */
using System;

using PelnoLor.Language;


using System.Collections.Generic;

using UnityEngine;

using UnityEngine.UI;

namespace PelnoLor.UI
{

    public class TimeSkipDialog : Dialog
    {

        public enum Types
        {

            Room,

            Observation,
        }

        /// <summary>
        /// Listeners of BoughtTimeSkip run only after the price has been paid.
        /// </summary>
        public delegate void TimeSkipEvent();

        public event TimeSkipEvent BoughtTimeSkip;

        /// <summary>
        /// Language id of the explanation for each skip type.
        /// </summary>
        private readonly static Dictionary<Types, string> languageIds = new Dictionary<Types, string>
        {
            { Types.Room,        "txt_RoomTimeSkip"        },
            { Types.Observation, "txt_ObservationTimeSkip" }
        };

        private Types currentType;

        private Price price;

        protected override void InitializeCustom()

        {

            this.GetComponentInAnchestorsByName<Button>("btn_Skip").onClick.AddListener(OnBoughtTimeSkip);
        }

        public void Setup(Types type, Price price)

        {

            this.price = price;

            currentType = type;

            SetText();

            SetPrice();

            Open();
        }

        private void SetText()

        {

            string id;

            if (!languageIds.TryGetValue(currentType, out id))

            {

                // A type without an entry in languageIds fails here rather than showing stale
                // text.
                throw new NotImplementedException("No text found for type " + currentType.ToString());
            }

            this.GetComponentInAnchestorsByName<LanguageRefresher>("txt_Info").SetLanguageId(id);
        }

        private void SetPrice()

        {

            // With no price, the price label and icon keep their previous content.
            if (price == null) return;

            if (price.Value != 0)

            {

                this.GetComponentInAnchestorsByName<Text>("txt_Price").text = price.Value.ToString();
            }

            else

            {

                // A price of 0 is shown as the translated word for free instead of "0".
                this.GetComponentInAnchestorsByName<Text>("txt_Price").text = LanguageLoader.Instance.GetTranslation("btn_Free");
            }

            // The icon sprite is the Sprites value whose name matches the currency's name.
            this.GetComponentInAnchestorsByName<Image>("img_CurrencyIcon").sprite = SpriteResources.Instance.Get(EnumExtension.FindEnumValue<Sprites>(typeof(Sprites), price.Currency.ToString()));
        }

        private void OnBoughtTimeSkip()

        {

            // When the player can't afford it, the dialog stays open and no event fires.
            if (!price.CanBeBought)

            {

                DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(price);
                return;
            }

            else

            {

                // The purchase is tagged with the skip type, e.g. "BoughtTimeSkip(Room)".
                price.Buy("BoughtTimeSkip(" + currentType.ToString() + ")");
            }

            if (BoughtTimeSkip != null)

            {

                BoughtTimeSkip();
            }

            Close();
        }
    }
}
