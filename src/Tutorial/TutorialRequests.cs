/*
 * Keeps a lazily created singleton list with one request per Tutorials value. GetTutorialConfig
 * finds a request by its derived name and returns its Loaded content. OnLoaded loads the
 * controller's state, then loads the Main tutorial if it has not been played.
 */
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Core;

namespace Tutorial
{
    public class TutorialRequests : List<TutorialRequest>
    {
        #region Singleton

        private static TutorialRequests unique;

        /// <summary>
        /// Each value's name gets "Tutorial" appended, so Tutorials.Main becomes a request named
        /// "MainTutorial", matching the lookup below.
        /// </summary>
        private TutorialRequests() => System.Enum.GetValues(typeof(Tutorials)).Cast<Tutorials>().ToList().ForEach(t => Add(new TutorialRequest(t + "Tutorial")));

        public static TutorialRequests Instance
        {
            get
            {
                if (unique == null) unique = new TutorialRequests();
                return unique;
            }
        }

        #endregion

        public string GetTutorialConfig(Tutorials tutorial) => this.Where(tr => tr.Name.Equals(tutorial + "Tutorial")).FirstOrDefault().Loaded;

        public void OnLoaded()
        {
            Controller.Instance.Load();
            if (!Controller.Instance.HasPlayed(Tutorials.Main))
                Controller.Instance.LoadTutorial(GetTutorialConfig(Tutorials.Main));
        }

        public void OnPlayerLevelUp(Player player)
        {
        }
    }
}
