/*
 * Coupon button: Awake initializes the base Redeemer, makes a click open the coupon input window,
 * and listens for that window closing. RedeemCouponPackage turns each package entry into a
 * currency price, a bonus doctor or medicines and grants them. OnClosed later shows the granted
 * prices in a dialog once.
 */
#region

using System.Collections.Generic;
using System.Linq;
using PelnoLor.Medicine;
using NonPlayerCharacter;
using NonPlayerCharacter.Doctors;
using PelnoLor.Hospital;
using PelnoLor.Prototype;
using UnityEngine.UI;
using Alvario.Modules.Coupons;
using Attribute = NonPlayerCharacter.Doctors.Attribute;

#endregion

namespace PelnoLor.UI
{
    public class CouponRedeemItem : Redeemer
    {
        private List<Price> rewards;


        private void Awake()
        {
            base.Initialize(113, GameController.Instance.Player.Id.ToString(), "GAME_ID_PLACEHOLDER", "SECRET_PLACEHOLDER", false, "1", "UNDEFINED", "0");

            GetComponent<Button>().onClick.AddListener(OnClicked);

            // The handler is removed in OnDestroy so the static event does not keep calling into a
            // destroyed item.
            CouponModule.OnCloseCouponWindow += OnClosed;
        }

        private void OnDestroy()
        {
            CouponModule.OnCloseCouponWindow -= OnClosed;
        }



        public override void RedeemCouponPackage(Dictionary<string, double> package)
        {
            List<MedicineData> medicineRewards = new List<MedicineData>();
            // Kept in a field so that OnClosed can list these rewards after the window closes.
            rewards = new List<Price>();

            foreach (KeyValuePair<string, double> kvp in package)
            {
                switch (kvp.Key)
                {
                    case "HardCurrency":
                        // Amounts arrive as double and are narrowed to float.
                        rewards.Add(new Price(Currencies.HardCurrency, (float)kvp.Value, true));
                        break;
                    case "SoftCurrency":
                        rewards.Add(new Price(Currencies.SoftCurrency, (float)kvp.Value, true));
                        break;
                    case "Experience":
                        rewards.Add(new Price(Currencies.Experience, (float)kvp.Value, true));
                        break;
                    case "Books":
                        rewards.Add(new Price(Currencies.Books, (float)kvp.Value, true));
                        break;
                    case "FirstPayItem":
                        DoctorData newDoctor = NPCFactory.CreateDoctorData(NPCGenders.Female, "OfficeLady_1", true);
                        // Every non-null attribute of the new doctor is upgraded once before the
                        // doctor joins the active hospital's lobby.
                        foreach (Attribute attr in newDoctor.Attributes)
                        {
                            if (attr != null)
                                attr.Upgrade();
                        }

                        NPCController.Instance.CreateDoctor(newDoctor).AttachToRoom(HospitalController.Instance.Active.Lobby);

                        // Records that the first payment item was granted, and saves right away.
                        SaveHandler.Module.Set<bool>("RecievedFirstPaymentItem", true);
                        SaveHandler.Module.Save();

                        break;
                    default:
                        if (kvp.Key.StartsWith("med_"))
                        {
                            // Uses the first quality prototype whose Value is 3; FirstOrDefault
                            // yields null if there is none.
                            MedicineQuality quality = Prototypes.Instance.All
                                .OfType<MedicineQuality>()
                                .Where(mq => mq.Value == 3)
                                .FirstOrDefault();

                            Prototype.Medicine medicine = Prototypes.Instance.Get<Prototype.Medicine>(kvp.Key);
                            if(medicine != null)
                            {
                                // Unknown medicine ids are skipped, and the amount is truncated,
                                // so 2.9 becomes 2. Keys that match no case and do not start with
                                // med_ are ignored.
                                medicineRewards.Add(new MedicineData(0, medicine, quality, (int)kvp.Value));
                            }
                        }

                        break;
                }
            }

            // Rewards are granted only after the whole package has been parsed.
            foreach (Price reward in rewards)
            {
                reward.Collect(1f);
            }

            foreach(MedicineData data in medicineRewards)
            {
                Medicines.Instance.AddMedicineAsReward(data);
            }
        }


        public void OnClosed()
        {
            // Null means nothing was redeemed since the last dialog; a package with only doctor or
            // medicine entries leaves an empty list, so the dialog still opens.
            if (rewards == null) return;
            RecievedItemsDialog dialog = DialogContainer.Instance.Get<RecievedItemsDialog>();
            dialog.Setup(null, rewards.ToArray(), null);
            dialog.Open();
            // Cleared so that a later close without a new redemption shows nothing.
            rewards = null;
        }


        public void OnClicked()
        {
            CouponModule.OpenCouponInputWindow();
        }
    }
}
