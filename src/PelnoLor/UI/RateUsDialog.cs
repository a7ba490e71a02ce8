/*
 * Asks the player for a star rating and then sends them to a support page or to the Android store
 * page. Initialization loads a grayscale material and builds the redirect URLs from the system
 * language. It also collects the child buttons named panel_Star, wires the rating button, and
 * makes the dialog close itself if it opens while the tutorial is active. Clicking a star saves
 * its zero-based index as UserRating, grays out the stars after it and spawns a star effect sized
 * by its position. Sending reads the saved rating: 3 or more marks the game as rated and opens the
 * Android store link, and anything lower opens the support page.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;
using PelnoLor.Medicine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using PelnoLor.Core;
using PelnoLor.Hospital.UI;
using PelnoLor.Prototype;
using PelnoLor.Hospital;

namespace PelnoLor.UI
{
	public class RateUsDialog : Dialog
	{
		#region Definitions

		/// <summary>
		/// Keys into the static redirect table.
		/// </summary>
		private enum Redirect
		{
			Support,
			Android,
			iOS
		}

		#endregion
		#region Constructor
		
		public RateUsDialog() : base() { }
		
		#endregion
		#region UI Methods
		
		protected override void InitializeCustom()
        {
            // The material is static, so it is loaded once and shared by every instance.
            if (blackAndWhiteShader == null)
                blackAndWhiteShader = Resources.Load<Material>("Materials/UIBlackWhite");
            
            InitializeRedirects();
            FetchClickableStars();

			transform.GetComponentInAnchestorsByName<Button>("btn_RateUs").onClick.AddListener(OnSendRating);

            #pragma warning disable CS0067
			// Opened is static and fires for every dialog, so the handler first ignores dialogs
			// other than this one.
			Dialog.Opened += (Dialog trigger) =>
                {
                    if (this != trigger)
                        return;

                    // While the tutorial runs, this dialog closes as soon as it opens.
                    if (Tutorial.Controller.Instance.IsActive)
                        Close();
                };
            #pragma warning restore CS0067
		}
		
		#endregion
		#region Methods

        private void InitializeRedirects()
        {
            // Maps the system language to a two-letter code used in the support and iOS URLs; any
            // language not listed falls back to en.
            var language = Application.systemLanguage;
            var langCode = "";

            switch (language)
            {
                case SystemLanguage.German:
                    langCode = "de";
                    break;

                case SystemLanguage.Polish:
                    langCode = "pl";
                    break;

                case SystemLanguage.French:
                    langCode = "fr";
                    break;

                case SystemLanguage.Hungarian:
                    langCode = "hu";
                    break;

                case SystemLanguage.Dutch:
                    langCode = "nl";
                    break;

                case SystemLanguage.Romanian:
                    langCode = "ro";
                    break;

                case SystemLanguage.Italian:
                    langCode = "it";
                    break;

                case SystemLanguage.Spanish:
                    langCode = "es";
                    break;

                default:
                    langCode = "en";
                    break;
            }

            // The table is static and built only once, so the language code is fixed by the first
            // initialization.
            if (redirects == null)
            {
                redirects = new Dictionary<Redirect, string>()
                {
                    { Redirect.Support, string.Format("https://support.studio.example/{0}/reports/113?isApp=1", langCode) },

                    { Redirect.Android, string.Format("https://play.google.com/store/apps/details?id=YOUR_ANDROID_APP_ID") },

                    { Redirect.iOS, string.Format("https://itunes.apple.com/{0}/app/evvolor-hospital-tower/idYOUR_IOS_APP_ID", langCode) }
                };
            }
        }
		
        private void FetchClickableStars()
        {
            // The static list is replaced on each initialization, so it holds the stars of the
            // most recently initialized instance.
            stars = new List<Button>();

            foreach (var s in GetComponentsInChildren<Button>())
            {
                if (s.name == "panel_Star")
                {
                    // Each lambda captures its own star, because a foreach variable is fresh on
                    // each iteration in C# 5 and later.
                    s.onClick.AddListener(() => OnClickedStar(s));

                    stars.Add(s);
                }
            }
        }

		private void OnSendRating()
		{
			// Support is the default. Ratings are zero-based star indices, so a value of 3 or more
			// means the fourth star or later.
			var redirect = redirects[Redirect.Support];

            if (SaveHandler.Module.Get<int>("UserRating") >= 3)
            {
                SaveHandler.Module.Set("Rated", true);

                redirect = redirects[Redirect.Android];
            }
				
            Close();

			Application.OpenURL(redirect);
		}

		private void OnClickedStar(Button trigger)
        {
            // Ignores buttons that FetchClickableStars didn't collect.
            if (!stars.Contains(trigger))
                return;

            // The first star saves 0 and the third star saves 2.
            SaveHandler.Module.Set("UserRating", stars.IndexOf(trigger));

            // Inactive all stars.
            stars.ForEach(s => s.GetComponent<Image>().material = blackAndWhiteShader);

            // Active all stars before and including best rating.
            for (var i = 0; i <= stars.IndexOf(trigger); i++)
                stars[i].GetComponent<Image>().material = null;
            
            // The effect spawns at the clicked star, scaled by that star's position.
            EffectFactory.Create(EffectFactory.Types.Star, trigger.gameObject.GetComponent<RectTransform>(), EvaluateScale(stars.IndexOf(trigger)), Vector3.one);
        }

        /// <summary>
        /// Middle stars get larger effects. Index 0 or 4 gives 0.75 × 0.6 = 0.45, index 1 or 3
        /// gives 0.6, and index 2 or any other index gives 0.75 on each axis.
        /// </summary>
        private Vector3 EvaluateScale(int index)
        {
            var scale = 1.0f;

            if (index == 0 || index == 4)
                scale = 0.6f;
            else if (index == 1 || index == 3)
                scale = 0.8f;
        
            return Vector3.one * 0.75f * scale;
        }
		
		#endregion
		#region Member
		
		/// <summary>
		/// Static, built once from the language found at first initialization.
		/// </summary>
		private static Dictionary<Redirect, string> redirects;

        private static Material blackAndWhiteShader;

        /// <summary>
        /// Static; OnClickedStar uses each star's index in this list as the rating.
        /// </summary>
        private static List<Button> stars;
		
		#endregion

	} // End of class.
	
} // End of namespace.
