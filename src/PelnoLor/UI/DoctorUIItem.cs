/*
 * One row of the doctors dialog: a hired doctor, or a doctor offered in the shop. The row shows the
 * doctor's name, level and details (portrait, attributes, specifications) and sets its action
 * button to what the doctor's situation and the dialog's tab call for; the button reads Data and
 * Offer from here. A change of the doctor's data refreshes the row. The details fold in and out;
 * GetRealHeight is the height the list lays the row out with.
 */
using System.Linq;
using NonPlayerCharacter;
using Offers;
using PelnoLor.Hospital;
using PelnoLor.Processes;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class DoctorUIItem : UIItem
    {
        private DoctorActionButton action;

        private RectTransform content;

        private bool isContentVisible;

        /// <summary>
        /// The doctor of the row; for an offer, the doctor the offer rewards.
        /// </summary>
        public DoctorData Data
        {
            get;
            private set;
        }

        /// <summary>
        /// The shop offer of the row, or null for a hired doctor.
        /// </summary>
        public IOffer Offer
        {
            get;
            private set;
        }

        protected override void Awake()
        {
            base.Awake();

            this.action = this.GetComponentInChildren<DoctorActionButton>(true);
            this.action.ParentItem = this;

            this.content = this.GetComponentInAnchestorsByName<RectTransform>("panel_Content");
            this.GetComponentInAnchestorsByName<Button>("btn_Fold").onClick.AddListener(this.OnFold);

            this.SetContentVisible(false, false);
        }

        private void OnDestroy()
        {
            if (this.Data != null)
            {
                this.Data.HasChanged -= this.OnDataChanged;
            }
        }

        public void Setup(DoctorData data)
        {
            this.Offer = null;
            this.SetData(data);
        }

        public void Setup(IOffer offer)
        {
            this.Offer = offer;
            this.SetData(offer.Contents.Select(c => c.Value).OfType<DoctorData>().FirstOrDefault());
        }

        public void SetBestChoice(bool bestChoice)
        {
            this.GetComponentInAnchestorsByName<RectTransform>("panel_BestChoice").gameObject.SetActive(bestChoice);
        }

        /// <summary>
        /// Hides the details without laying the list out again; the caller does that once for all rows.
        /// </summary>
        public void FoldIn()
        {
            this.SetContentVisible(false, false);
        }

        public void FoldOut()
        {
            this.SetContentVisible(true, true);
        }

        /// <summary>
        /// Shows or hides the details. With refresh, showing folds the other rows in, and the list
        /// is laid out again.
        /// </summary>
        public void SetContentVisible(bool visible, bool refresh)
        {
            this.isContentVisible = visible;
            this.content.gameObject.SetActive(visible);

            if (!refresh)
            {
                return;
            }

            DoctorsDialog dialog = DialogContainer.Instance.Get<DoctorsDialog>();

            if (visible)
            {
                dialog.FoldInChildren(this);
            }

            dialog.RefreshItems(this);
        }

        public float GetRealHeight()
        {
            return this.isContentVisible ? this.Height + this.content.rect.height : this.Height;
        }

        private void OnFold()
        {
            this.SetContentVisible(!this.isContentVisible, true);
        }

        private void SetData(DoctorData data)
        {
            if (this.Data != null)
            {
                this.Data.HasChanged -= this.OnDataChanged;
            }

            this.Data = data;
            this.Data.HasChanged += this.OnDataChanged;

            this.Refresh();
        }

        private void OnDataChanged(NPCData data)
        {
            this.Refresh();
        }

        private void Refresh()
        {
            this.GetComponentInAnchestorsByName<Text>("txt_DoctorName").text = string.Format("Dr. {0}", this.Data.Name);
            this.GetComponentInAnchestorsByName<Text>("txt_DoctorLevel").text = this.Data.Level.ToString();
            this.GetComponentInAnchestor<DoctorDetailPanel>().Setup(this.Data);

            this.SetAction();
        }

        /// <summary>
        /// An offer is bought; a finished process is collected, a running one skipped, a waiting
        /// doctor sent to the break room; otherwise the tab decides.
        /// </summary>
        private void SetAction()
        {
            if (this.Offer != null)
            {
                this.action.Setup(this.Offer.Currency == Currencies.HardCurrency ? DoctorActionButton.States.BuyHC : DoctorActionButton.States.BuySC);
                this.action.SetPrice(this.Offer.Price);
                return;
            }

            if (this.Data.Processor.Any(p => p is ICollectable && (p as ICollectable).CanBeCollected))
            {
                this.action.Setup(DoctorActionButton.States.Ready);
                return;
            }

            Alvario.Modules.Processes.Process current = this.Data.Processor.Current;

            if (current != null && current.IsRunning)
            {
                this.action.Setup(DoctorActionButton.States.Skip);
                this.action.SetPrice(GameUtility.GetPriceForRemainingTime(current.Remaining, current is Training ? GameUtility.SkipTimeModifier.SkipTimeDocTrain : GameUtility.SkipTimeModifier.SkipTimeRecovery));
                return;
            }

            Doctor doctor = this.Data.Parent as Doctor;

            if (doctor != null && doctor.IsWaiting)
            {
                this.action.Setup(DoctorActionButton.States.AddFromWaiting);
                return;
            }

            DoctorsDialog dialog = DialogContainer.Instance.Get<DoctorsDialog>();

            switch ((DoctorTabTypes)this.GetComponentInAnchestor<TabBar>(dialog).ActiveIndex)
            {
                case DoctorTabTypes.Training:
                    if (this.Data.IsAtMaximumLevel)
                    {
                        this.action.Setup(DoctorActionButton.States.Empty);
                    }
                    else
                    {
                        this.action.Setup(DoctorActionButton.States.StartTraining);
                        this.action.SetPrice(Prototypes.Instance.GetDoctorLevel(this.Data.Level + 1).Required);
                    }
                    break;
                case DoctorTabTypes.Treatment:
                    this.action.Setup(DoctorActionButton.States.TreatmentRoom);
                    break;
                case DoctorTabTypes.Break:
                    this.action.Setup(DoctorActionButton.States.Assigned);
                    break;
                default:
                    this.action.Setup(dialog.DirectAssignAvailable && HospitalRoom.Assign.SelectedRoom != null ? DoctorActionButton.States.Choose : DoctorActionButton.States.Assign);
                    break;
            }
        }
    }
}
