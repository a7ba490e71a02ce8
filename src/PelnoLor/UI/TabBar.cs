/*
 * Groups the child Tabs, indexed in the order GetComponentsInChildren returns them, keeps the tab
 * at ActiveIndex active and reports changes through OnIndexChanged.
 */
using System.Collections.Generic;

namespace PelnoLor.UI
{
    public class TabBar : UIItem
    {
        public delegate void ChangeDelegate(int activeIndex);
        public ChangeDelegate OnIndexChanged;
        private readonly List<Tab> tabs = new List<Tab>();

        public int ActiveIndex { get; private set; }

        protected override void Awake()
        {
            ActiveIndex = 0;

            tabs.AddRange(GetComponentsInChildren<Tab>());

            for (var i = 0; i < tabs.Count; i++)
            {
                tabs[i].Index = i;
                tabs[i].OnStateChanged += Refresh;
                tabs[i].Deactivate();
            }

            // Tabs start inactive, so the Deactivate calls send nothing. Activating tab 0 calls
            // Refresh(0, true), which returns because ActiveIndex is already 0, so no
            // OnIndexChanged is raised at startup.
            if (tabs.Count > 0)
                tabs[ActiveIndex].Activate();
        }

        public void Refresh(int activeIndex, bool active)
        {
            if (ActiveIndex == activeIndex)
                return;

            if (!active)
                return;

            ActiveIndex = activeIndex;

            // Other tabs are switched off through IsActive rather than Deactivate, so they send no
            // OnStateChanged back into Refresh.
            foreach (var t in tabs)
                t.IsActive = t.Index == ActiveIndex;

            if (OnIndexChanged != null)
                OnIndexChanged(ActiveIndex);
        }

        /// <summary>
        /// Unlike Refresh, raises no OnIndexChanged.
        /// </summary>
        public void SetIndex(int index)
        {
            ActiveIndex = index;
            tabs.ForEach(t => t.IsActive = t.Index == index);
        }
    }

}
