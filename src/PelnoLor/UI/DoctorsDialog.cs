/*
 * Runs a tabbed doctor dialog whose list is rebuilt whenever the tab changes. InitializeCustom
 * resolves the tab bar, list and buttons, hides the dialog, and subscribes to game events. Those
 * events close it or mark the training tab as having new content. Opening subscribes SetItems to
 * tab changes and rebuilds for the active tab, and closing this dialog unsubscribes and empties
 * the list. SetItems clears the list, toggles per-tab panels, then adds separators, offers or
 * doctor items before scrolling to the top and unfolding any focused item. SetActiveTab stores a
 * room and doctor identifier that SetItems uses for ranking and focus, and OnClose resets the
 * room.
 */
using PelnoLor.Exception;
using PelnoLor.Hospital;
using PelnoLor.Language;
using NonPlayerCharacter;
using NonPlayerCharacter.Doctors;
using Offers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using USingle = UnityEngine.UI.Button;

namespace PelnoLor.UI
{
    /// <summary>
    /// Managing UI-behavior for the doctor-dialog.
    /// </summary>
    public class DoctorsDialog : Dialog
    {
        /// <summary>
        /// Initialize basic variables. Initialize the DoctorDialog for every other script.
        /// </summary>
        protected override void InitializeCustom()
        {
            // Tabs on the top
            tabs = GetComponentInAnchestor<TabBar>(this);

            // A missing tab bar or list aborts initialization with a UIException. Later methods
            // use these fields without null checks.
            if (tabs == null)
            {
                throw new UIException("Unable to find TabBar! " + this);
            }

            // Where are all items located
            items = GetComponentInAnchestor<VerticalList>(this);

            if (items == null)
            {
                throw new UIException("Unable to find VerticalList! " + this);
            }

            // Object to add or remove items
            listObject = GetComponentInAnchestorsByName<RectTransform>(this, "panel_ListContainer").gameObject;

            if (listObject == null)
            {
                throw new UIException("Unable to find ListObject! " + this);
            }

            // Button handlers are attached only here, once per initialization.
            booksButton = GetComponentInAnchestorsByName<USingle>(this, "btn_BookShop");
            booksButton.onClick.AddListener(OnOpenBookShop);

            USingle changeOfferButton = GetComponentInAnchestorsByName<USingle>(this, "btn_ChangeOffer");
            changeOfferButton.onClick.AddListener(OnChangeOffer);

            reload = GetComponentInAnchestorsByName<USingle>(this, "btn_ReloadBreak");
            reload.onClick.AddListener(OnReloadBreak);
            
            // Open UI-Objects if dialog opens, close if closes
            Opened += delegate (Dialog trigger)
            {
                // The handler receives whichever dialog opened and ignores every dialog except
                // this one.
                if (trigger != this)
                {
                    return;
                }

                // During the active Training tutorial the dialog is forced onto the training tab.
                // That call already rebuilds the list, and the SetItems call below rebuilds it a
                // second time.
                if (Tutorial.Controller.Instance.IsActive && Tutorial.Controller.Instance.Current ==
                    Tutorial.Tutorials.Training)
                {
                    SetActiveTab(DoctorTabTypes.Training);
                }

                // This subscription is removed in OnClose when this dialog closes.
                // SetItems(tabs.ActiveIndex) then rebuilds for whatever index SetActiveTab left on
                // the tab bar.
                tabs.OnIndexChanged += SetItems;

                //select the right tab, if a room delivered a specific DoctorTabType.
                SetItems(tabs.ActiveIndex);
            };

            // The dialog stays hidden until Open is called.
            gameObject.SetActive(false);

            Closed += OnClose;

            // A doctor level-up and the start of an assignment both close the dialog. When the
            // level-up dialog later closes, OnClose reopens this one on the training tab.
            DoctorData.ShallLevelUp += delegate { Close(); };

            NPC.AssignStart += delegate { Close(); };

            // if a doctor ends his training, make the "New Doctor"-Tag appear. But only if the player is not in the Training-tab right now
            DoctorData.TrainingEnded += delegate (DoctorData npc)
            {
                // The new-content marker is only shown when the training tab is not already the
                // one on display.
                if (this.active == DoctorTabTypes.Training)
                {
                    return;
                }

                this.SetNewContentTab(DoctorTabTypes.Training, true);
            };

        }

        /// <summary>
        /// This method activates the given tab and remembers the room and doctor to focus.
        /// After it the method sets all items.
        /// </summary>
        /// <param name="openedByRoom">Not needed, if the doctor dialog shall not directly assign</param>
        public void SetActiveTab(DoctorTabTypes tabType, string openedByRoom = "", int docIdentifier = 0)
        {
            // The room and identifier must be stored before SetItems runs. SetItems reads them to
            // choose direct-assign ranking and the focused item.
            active = tabType;

            this.OpenedByRoom = openedByRoom;
            this.itemToFocus = docIdentifier;

            // The tab bar index is the enum value cast to int, so the tab bar order must match the
            // DoctorTabTypes order.
            tabs.SetIndex((int)tabType);
            
            SetItems(tabType);

            // Opening a tab clears its new-content marker.
            this.SetNewContentTab(tabType, false);
        }

        private void SetNewContentTab(DoctorTabTypes tab, bool active)
        {
            // Tab headers are numbered from 1. The enum value plus one picks the header, so value
            // 0 maps to "btn_Tab1".
            Tab tabHeader = GetComponentInAnchestorsByName<Tab>(tabs, "btn_Tab" + (int)(tab + 1));

            // A missing header or marker panel is silently ignored.
            if (tabHeader == null)
            {
                return;
            }

            RectTransform newContent = GetComponentInAnchestorsByName<RectTransform>(tabHeader, "panel_NewContent");

            if (newContent == null)
            {
                return;
            }

            newContent.gameObject.SetActive(active);
        }

        /// <summary>
        /// Called if tab is changed. Sets the items by index of the VerticalList.
        /// </summary>
        /// <param name="tabIndex">Tab index.</param>
        private void SetItems(int tabIndex)
        {
            // Casts the tab bar index straight to the enum, so the index and enum values must line
            // up.
            this.SetItems((DoctorTabTypes)tabIndex);
        }

        /// <summary>
        /// The size of a DoctorItems changed. Move all items to Snap the front item properly.
        /// </summary>
        public void RefreshItems(UIItem trigger)
        {
            // The content-changed delegate is only invoked when the list has subscribers.
            if (this.items.OnContentChanged != null)
            {
                this.items.OnContentChanged.Invoke(trigger);
            }
        }

        /// <summary>
        /// This method sets the inner items of the dialog. 
        /// It clears the list and creates new items for the given tab.
        /// </summary>
        /// <param name="tab">Active tab</param>
        private void SetItems(DoctorTabTypes tab)
        {
            active = tab;

            // Clearing first means each rebuild starts empty, so switching tabs never duplicates
            // items.
            items.Clear();

            // The locked message is hidden by default, and only the training branch below can show
            // it again.
            GetComponentInAnchestorsByName<Text>(this, "txt_TrainingLocked").gameObject.SetActive(false);;
            // Books
            GetComponentInAnchestorsByName<RectTransform>(this, "panel_Books").gameObject.SetActive(tab == DoctorTabTypes.Training);
            // The book count is re-read from the player on every rebuild.
            GetComponentInAnchestorsByName<Text>(this, "txt_BooksAmount").text = GameController.Instance.Player.Get(Currencies.Books).ToString();

            // Offer
            GetComponentInAnchestorsByName<RectTransform>(this, "panel_Offer").gameObject.SetActive(tab == DoctorTabTypes.Buy);

            // Reload
            reload.gameObject.SetActive(tab == DoctorTabTypes.Break);

            // Set header text of the current tab
            SetHeader((int)tab);

            // Doctors of the current tab
            IEnumerable<Doctor> doctorCollection = null;

            // CreateItem sets this again when a created doctor matches itemToFocus.
            focusedItem = null;

            switch (tab)
            {
                case DoctorTabTypes.Assign:

                    // When a room opened the dialog, that room's current doctor offer is added
                    // before any doctors.
                    if (!string.IsNullOrEmpty(OpenedByRoom))
                    {
                        IOffer offer = OfferController.Instance.GetCurrentDoctorOffer(OpenedByRoom);
                        this.CreateOffer(offer);
                    }

                    doctorCollection = NPCController.Instance.GetDoctorsForTab(tab);
                    break;

                case DoctorTabTypes.Treatment:
                case DoctorTabTypes.Training:
                case DoctorTabTypes.Break:
                    doctorCollection = NPCController.Instance.GetDoctorsForTab(tab);
                    break;

                case DoctorTabTypes.Buy:
                    // Offers are those for the player's level, ordered by descending Identifier,
                    // so the highest identifier is listed first.
                    foreach (IOffer offer in OfferController.Instance.GetCurrentDoctorOffers((int)GameController.Instance.Player.Level).OrderByDescending(o => o.Identifier))
                    {
                        CreateOffer(offer);
                    }
                    break;
            }

            // The Buy tab leaves doctorCollection null, so it shows only offers.
            if (doctorCollection != null)
            {
                // This is a deferred LINQ query. It is re-evaluated each time it is enumerated
                // below, and entries whose Data is not DoctorData are dropped.
                doctors = doctorCollection.Select(doctor => doctor.Data).OfType<DoctorData>();

                if (tab == DoctorTabTypes.Training)
                {
                    // Training is part of the story
                    bool visible = true;
                    string key = "txt_TrainingLocked";

                    // Training is locked below level 7 with the "txt_TrainingLocked" text. At
                    // level 7 or higher with tutorials enabled, it is locked with
                    // "txt_UnlockedByTutorial" while the Training tutorial is unplayed, inactive
                    // and not current. For example, level 8 with that tutorial unplayed, inactive
                    // and not current shows the tutorial message and an empty list.
                    if ((int)GameController.Instance.Player.Level < 7)
                    {
                        visible = false;

                    }   
                    else if (PlayerPrefs.GetInt("TutorialsEnabled") == 1)
                    {
                        if (!Tutorial.Controller.Instance.HasPlayed(Tutorial.Tutorials.Training) && !Tutorial.Controller.Instance.IsActive)
                        {
                            if (Tutorial.Controller.Instance.Current.Equals(Tutorial.Tutorials.Training) == false)
                            {
                                visible = false;
                                key = "txt_UnlockedByTutorial";
                            }
                        }
                    }


                    GetComponentInAnchestorsByName<Text>(this, "txt_TrainingLocked").gameObject.SetActive(!visible);
                    GetComponentInAnchestorsByName<Text>(this, "txt_TrainingLocked").text = LanguageLoader.Instance.GetTranslation(key);

                    // The list is still built while the Training tutorial is active and current,
                    // even if the lock rule above hid it.
                    if (visible || (Tutorial.Controller.Instance.IsActive && Tutorial.Controller.Instance.Current == Tutorial.Tutorials.Training))
                    {
                        // A doctor counts as in training when its processor has queued entries or
                        // a current one. Those doctors go under the during-training separator, and
                        // the rest go under the available separator.
                        if (doctors.Where(d => d.Processor.Count != 0 || d.Processor.Current != null).FirstOrDefault() != null)
                        {
                            SetSeperator("txt_DuringTraining");

                            foreach (DoctorData doctor in doctors.Where(d => d.Processor.Count != 0 || d.Processor.Current != null))
                            {
                                CreateItem(doctor);
                            }
                        }

                        if (doctorCollection.Where(d => d.Data.Processor.Current == null && d.Data.Processor.Count == 0).FirstOrDefault() != null)
                        {
                            SetSeperator("txt_Available");

                            foreach (DoctorData doctor in doctors.Where(d => d.Processor.Current == null && d.Processor.Count == 0))
                            {
                                CreateItem(doctor);
                            }
                        }
                    }
                }
                else
                {
                    // This defaults to empty, so without a room the exclusion check below skips
                    // nobody.
                    IEnumerable<DoctorData> consideredDoctors = new DoctorData[] { };

                    if (this.DirectAssignAvailable)
                    {
                        // Only doctors whose specifications contain the room string are ranked.
                        consideredDoctors = doctors.OfType<DoctorData>().Where(d => d.Specifications.Contains(OpenedByRoom));

                        // Insertion sort using CompareTo against the room. Each doctor is inserted
                        // before the first ranked entry it compares below, or appended otherwise.
                        // With [A, B] and a new C where C<B but not C<A, the result is [A, C, B].
                        List<DoctorData> bestOption = new List<DoctorData>();
                        foreach (DoctorData doctor in consideredDoctors)
                        {

                            int bestIndex = bestOption.Count;
                            foreach (DoctorData other in bestOption)
                            {
                                // Finds other's position by equality, which is its loop position
                                // while the list holds no equal duplicates.
                                int index = bestOption.FindIndex(d => d.Equals(other));

                                if (doctor.CompareTo(other, OpenedByRoom) < 0)
                                {
                                    bestIndex = index;
                                    break;
                                }
                            }

                            bestOption.Insert(bestIndex, doctor);
                        }

                        foreach (DoctorData bestDoctor in bestOption)
                        {
                            // Only the first ranked doctor, and any doctor equal to it, is flagged
                            // as the best choice.
                            CreateItem(bestDoctor, bestDoctor.Equals(bestOption.First()));
                        }
                    }

                    // Unranked doctors follow the ranked ones, and ranked doctors are skipped so
                    // none is listed twice.
                    foreach (DoctorData doctor in doctors)
                    {
                        if (consideredDoctors.Contains(doctor))
                        {
                            continue;
                        }

                        CreateItem(doctor);
                    }
                }
            }

            foreach (ScrollRect scrollRect in this.GetComponentsInAnchestors<ScrollRect>())
            {
                // A normalized position of (0, 1) scrolls each scroll view to its left and top
                // edge.
                scrollRect.normalizedPosition = new Vector2(0, 1);
            }

            if (focusedItem != null)
            {
                // The focused item is unfolded before snapping, so the snap uses its expanded
                // size.
                focusedItem.FoldOut();
                items.SnapToItem(focusedItem);
            }

            if (Tutorial.Controller.Instance.IsActive && Tutorial.Controller.Instance.Current == Tutorial.Tutorials.Training)
            {
                // During the Training tutorial every doctor item is expanded.
                this.UnfoldAll();
            }
        }

        private void UnfoldAll()
        {
            // Expands every doctor item, then refreshes the layout once using the last item. It
            // then snaps to the doctor whose parent object is named "DoctorToTrain", if one
            // exists.
            UIItem doctorToTrainItem = null;
            UIItem latestItem = null;
            foreach (DoctorUIItem doctor in this.items.GetComponentsInChildren<DoctorUIItem>())
            {
                doctor.SetContentVisible(true, false);
                latestItem = doctor;
                if (doctor.Data.Parent.name.Equals("DoctorToTrain"))
                {
                    doctorToTrainItem = doctor;
                }
            }

            if (latestItem != null)
            {
                this.RefreshItems(latestItem);
            }

            if (doctorToTrainItem != null)
            {
                items.SnapToItem(doctorToTrainItem);
            }
        }

        /// <summary>
        /// Sets the header text of the current tab by its index.
        /// </summary>
        /// <param name="activeIndex">Active index</param>
        private void SetHeader(int activeIndex)
        {
            // The header key ends with the tab index, so index 2 reads "header_DoctorTab_2".
            GetComponentInAnchestorsByName<Text>(this, "txt_Header").text = LanguageLoader.Instance.GetTranslation("header_DoctorTab_" + activeIndex);
        }

        private void SetSeperator(string languageKey)
        {
            GameObject instance = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Doctor/panel_CategorySeperator"));

            // Removes the "(Clone)" suffix that Unity appends to instantiated object names.
            instance.name = instance.name.Replace("(Clone)", string.Empty);

            instance.GetComponentInAnchestorsByName<Text>("txt_DoctorCategory").text = LanguageLoader.Instance.GetTranslation(languageKey);

            items.Add(instance.GetComponent<CategorySeperatorPanel>());
        }

        /// <summary>
        /// Create a item based on a specific prefab(DoctorItem), within the right index of the locator.
        /// </summary>
        /// <param name="data">NPC Data</param>
        private void CreateItem(DoctorData data, bool bestChoice = false)
        {
            // Index is the item count before adding, which includes separators and offers. With 3
            // existing items the name becomes "panel_DoctorItem(3)".
            int index = this.items.Count;

            // Creating object
            GameObject instance = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Doctor/panel_DoctorItem"));

            // Sets the index of the object
            instance.name = instance.name.Replace("(Clone)", "(" + index + ")");

            // Setup object
            instance.GetComponent<DoctorUIItem>().Setup(data);
            instance.GetComponent<DoctorUIItem>().SetBestChoice(bestChoice);

            // Adding item
            this.items.Add(instance.GetComponent<DoctorUIItem>());

            // Adding focus
            if (data.Parent.name.Equals("DoctorToTrain"))
            {
                this.itemToFocus = data.Identifier;
            }

            // Focus goes to the doctor whose identifier matches itemToFocus. If several match, the
            // last one created wins.
            if (data.Identifier.Equals(this.itemToFocus))
            {
                focusedItem = instance.GetComponent<DoctorUIItem>();

                focusedItem.name = "panel_DoctorItem(Focused)";
            }
        }

        /// <summary>
        /// Create an offer.
        /// </summary>
        private void CreateOffer(IOffer offer)
        {
            // A null offer, such as a room with no current offer, adds nothing.
            if (offer == null)
            {
                return;
            }

            GameObject instance = UnityEngine.Object.Instantiate(PrefabResources.Instance.Get("Prefabs/UI/Dialogs/Doctor/panel_DoctorOffer"));
            instance.name = instance.name.Replace("(Clone)", string.Empty);

            DoctorUIItem item = instance.GetComponent<DoctorUIItem>();

            item.Setup(offer);

            this.items.Add(item);
        }

        /// <summary>
        /// Reopen Doctor Dialog if is Level Ups is closed.
        /// </summary>
        /// <param name="trigger">Trigger of the event.</param>
        private void OnClose(Dialog trigger)
        {
            // Closing the level-up dialog rebuilds the training tab and reopens this dialog.
            // Closing this dialog unsubscribes from tab changes and empties the list. Closes of
            // other dialogs do neither.
            if (trigger is DoctorLevelUpDialog)
            {
                SetItems(DoctorTabTypes.Training);
                Open();
            }

            else if (trigger == this)
            {
                tabs.OnIndexChanged -= SetItems;

                items.Clear();
            }

            // Gives focus back to the active hospital's roof whenever it reports having focus.
            if (HospitalController.Instance.Active.Roof.HasFocus)
            {
                HospitalController.Instance.Active.Roof.Focus();
            }

            // The room is cleared whatever dialog closed, so direct assignment lasts only until
            // the next close event.
            this.OpenedByRoom = string.Empty;
        }

        /// <summary>
        /// This method fold in all Items except the parameter item.
        /// </summary>
        public void FoldInChildren(UIItem item = null)
        {
            // Folds in every doctor item under this dialog except the given one. With the default
            // null, every item is folded in.
            foreach (DoctorUIItem uiItem in this.GetComponentsInChildren<DoctorUIItem>())
            {
                if (uiItem.Equals(item))
                {
                    continue;
                }

                uiItem.FoldIn();
            }
        }

        /// <summary>
        /// Changes the current offer.
        /// </summary>
        private void OnChangeOffer()
        {
            // Changing offers costs 10 hard currency. If the player cannot pay, this dialog closes
            // and the information dialog shows the missing price.
            Price price = new Price(Currencies.HardCurrency, 10f);

            if (!price.CanBeBought)
            {
                this.Close();
                DialogContainer.Instance.Get<InformationDialog>().SetNotEnough(price);
                return;
            }

            // After paying, the offers for the player's level are regenerated and the Buy tab is
            // rebuilt to show them.
            price.Buy("BoughtChangeCurrentDoctorOffers");

            OfferController.Instance.RefreshDoctorOffers((int)GameController.Instance.Player.Level);

            this.SetItems(DoctorTabTypes.Buy);
        }

        private void OnOpenBookShop()
        {
            // Any open dialog, including this one, is closed before the shop opens on its books
            // tab.
            if (DialogContainer.Instance.GetOpenedDialog())
            {
                DialogContainer.Instance.CloseAll();
            }

            ShopDialog shop = DialogContainer.Instance.Get<ShopDialog>();

            shop.Open();
            shop.SetTab(Currencies.Books);
        }

        /// <summary>
        /// Reloads all doctors in a break room and closes the dialog.
        /// </summary>
        private void OnReloadBreak()
        {
            // Every doctor on the break tab is reloaded through the NPC controller, and then the
            // dialog closes.
            IEnumerable<DoctorData> breakDoctors = NPCController.Instance.GetDoctorsForTab(DoctorTabTypes.Break).Select(doctor => doctor.Data).OfType<DoctorData>();

            foreach (DoctorData data in breakDoctors)
            {
                NPCController.Instance.ReloadDoctor(data.Parent as Doctor);
            }

            Close();
        }

        private USingle reload;

        private GameObject listObject;

        private TabBar tabs;
        private VerticalList items;

        private USingle booksButton;

        /// <summary>
        /// Deferred query set by SetItems from the current tab's doctors. It is null until a doctor
        /// tab has been built.
        /// </summary>
        private IEnumerable<DoctorData> doctors;

        private DoctorTabTypes active;

        /// <summary>
        /// The index of item that shall be focused when opening the dialog
        /// </summary>
        private int itemToFocus = 0;

        /// <summary>
        /// Item found by CreateItem for the focus identifier. It is reset to null at the start of
        /// every rebuild.
        /// </summary>
        private DoctorUIItem focusedItem;

        /// <summary>
        /// Set by SetActiveTab and reset to empty in OnClose.
        /// </summary>
        public string OpenedByRoom
        {
            get;
            private set;
        }

        /// <summary>
        /// True while a non-empty room is stored. This enables the ranked list of room-matching
        /// doctors.
        /// </summary>
        public bool DirectAssignAvailable
        {
            get
            {
                return !string.IsNullOrEmpty(this.OpenedByRoom);
            }
        }

        /// <summary>
        /// The tab last set by SetActiveTab or SetItems.
        /// </summary>
        public DoctorTabTypes CurrentTab
        {
            get { return active; }
        }
    }
}
