/*
 * Wraps the scene's payment module as a lazily created singleton. Initialize finds or creates the
 * module object, registers and configures it, and subscribes to its callbacks. Purchase then
 * starts one purchase at a time. The module's callbacks clear the busy flags, and on success they
 * grant and show the rewards, save, track the purchase and raise events that UI can listen to. The
 * first successful purchase that is not a restore also grants a free upgraded doctor.
 */
using PelnoLor.Core;
using NonPlayerCharacter;
using NonPlayerCharacter.Doctors;
using PelnoLor.Prototype;
using PelnoLor.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Alvario.Modules.Core;
using Alvario.Modules.Payment;

namespace PelnoLor.Payment
{
    public class PaymentManager
    {
        private const string PaymentURL = "https://pay.example/mobile/mobilepay.php";
        private const string TestPaymentURL = "https://test.pay.example/mobile/mobilepay.php";
        private const int GameId = 113;
        private const int ServerId = 1;
        private const bool SandboxMode = false;


        private IPaymentModule module;

        /// <summary>
        /// Blocks overlapping purchases. It is set in Purchase and cleared on success, cancel,
        /// error and restore.
        /// </summary>
        private bool isPurchasing;
        /// <summary>
        /// While true, the first-purchase bonus doctor is withheld, so restored purchases do not
        /// grant it.
        /// </summary>
        private bool isRestoring;

        private bool paymentIsInitialized;

        public event PaymentCallback PurchaseRequested;
        public event PaymentCallback PurchasedSuccessfully;
        public event PaymentCallback PurchasedCancelled;

        public delegate void PaymentCallback();

        public bool IsPurchasing
        {
            get { return isPurchasing; }
            protected set { isPurchasing = value; }
        }

        public bool IsRestoring
        {
            get { return isRestoring; }
            protected set { isRestoring = value; }
        }

        public bool PaymentIsInitialized
        {
            get { return paymentIsInitialized; }
            protected set { paymentIsInitialized = value; }
        }

        private static PaymentManager unique;
        public static PaymentManager Instance
        {
            get
            {
                if (unique == null)
                {
                    unique = new PaymentManager();
                }

                return unique;
            }
        }

        private PaymentManager()
        {
        }

        /// <summary>
        /// Reuses an existing payment module if one is in the scene; otherwise it creates one on a
        /// new GameObject. The module survives scene loads and is registered so that Purchase can
        /// fetch it.
        /// </summary>
        public void Initialize(long playerId)
        {
            PaymentModule module = null;

            IPaymentModule p = GameObject.FindObjectOfType<PaymentModule>();
            if (p == null)
            {
                GameObject obj = new GameObject();
                module = obj.AddComponent<PaymentModule>();
            }
            else
            {
                module = p as PaymentModule;
            }

            this.module = module;

            UnityEngine.Object.DontDestroyOnLoad(module);

            ModuleManager.RegisterModule<IPaymentModule>(module);

            module.SetPaymentItems(PaymentItems.Items);
            module.SetGameId(GameId);
            module.SetPaymentUrl(PaymentURL);
            module.SetPlayerId(playerId);
            module.SetServerId(ServerId);

            // Removing each handler before adding it keeps repeated Initialize calls from
            // subscribing twice, which would grant rewards twice.
            module.OnError -= OnPaymentError;
            module.OnError += OnPaymentError;

            module.OnPaymentInitialized -= OnPaymentInitialized;
            module.OnPaymentInitialized += OnPaymentInitialized;

            module.OnPaymentSuccessfully -= OnPaymentSuccessfully;
            module.OnPaymentSuccessfully += OnPaymentSuccessfully;

            module.OnPurchase -= OnPaymentPurchase;
            module.OnPurchase += OnPaymentPurchase;

            module.OnUserCanceled -= OnUserCanceled;
            module.OnUserCanceled += OnUserCanceled;

            // Called after the items, ids, URL and handlers are set, so the module starts with its
            // full configuration.
            module.Initialize();
        }

        private void OnUserCanceled()
        {
            Debug.LogWarning("User cancled payment");
            IsPurchasing = false;
            IsRestoring = false;

            if (PurchasedCancelled != null)
            {
                PurchasedCancelled();
            }
        }

        private void OnPaymentPurchase(Product product)
        {
            Debug.Log("User purchased product " + product.metadata.localizedTitle);
        }

        private void OnPaymentSuccessfully(Product product)
        {
            IsPurchasing = false;

            List<DoctorData> doctorAwards = new List<DoctorData>();
            List<Price> priceAwards = new List<Price>();
            List<PelnoLor.Medicine.MedicineData> medicineHardRewards = new List<PelnoLor.Medicine.MedicineData>();

            // The save flag makes the bonus doctor a one-time reward that persists across
            // sessions.
            if (!SaveHandler.Module.Get<bool>("RecievedFirstPaymentItem", false) && !IsRestoring)
            {
                doctorAwards.Add(RecieveFirstPaymentItem());
                SaveHandler.Module.Set<bool>("RecievedFirstPaymentItem", true);
            }

            switch (product.definition.id)
            {
                case "khmnoads":
                    GameController.Instance.Player.PurchasedNoAds = true;
                    break;

                // The starter pack grants 1200 soft currency, 4 books and 12 units each of two
                // medicines. The medicines use the first MedicineQuality prototype with Value 3,
                // or null if there is none.
                case "khmstarterpack":
                    SaveHandler.Module.Set("BoughtFirstGoPackage", true);
                    SaveHandler.Module.Set("BoughtFirstPayment", true);
                    priceAwards.Add(new Price(Currencies.SoftCurrency, 1200));
                    priceAwards.Add(new Price(Currencies.Books, 4));

                    var qualityItem2 = Prototypes.Instance.All.OfType<MedicineQuality>().Where(mq => mq.Value == 3).FirstOrDefault();
                    var medicineItem = Prototypes.Instance.Get<Prototype.Medicine>("med_general_medical_practice");
                    medicineHardRewards.Add(new PelnoLor.Medicine.MedicineData(0, medicineItem, qualityItem2, 12));
                    medicineItem = Prototypes.Instance.Get<Prototype.Medicine>("med_orthopedics");
                    medicineHardRewards.Add(new PelnoLor.Medicine.MedicineData(0, medicineItem, qualityItem2, 12));
                    break;

                default:
                    SaveHandler.Module.Set("BoughtFirstPayment", true);
                    // Looks up the package by product id and grants its Value as hard currency.
                    // For example, "khmhardcurrencypack03" grants 120.
                    priceAwards.Add(new Price(Currencies.HardCurrency, PaymentItems.Items.Where(p => p.PackageId.Equals(product.definition.id)).FirstOrDefault().Value));
                    break;
            }

            foreach (DoctorData item in doctorAwards)
            {
                // Each awarded doctor is created and placed in the lobby of the active hospital.
                NPCController.Instance.CreateDoctor(item).AttachToRoom(Hospital.HospitalController.Instance.Active.Lobby);
            }
            foreach (Price item in priceAwards)
            {
                GameController.Instance.Player.Add(item.Currency, (int)item.Value);
            }
            foreach (PelnoLor.Medicine.MedicineData item in medicineHardRewards)
            {
                Medicine.Medicines.Instance.AddMedicineAsReward(item);

            }
            // Rewards are already granted at this point, so a missing dialog container or dialog
            // only skips the display.
            if (DialogContainer.Instance != null)
            {
                RecievedItemsDialog dialog = DialogContainer.Instance.Get<RecievedItemsDialog>();
                if (dialog != null)
                {
                    dialog.Setup(doctorAwards.ToArray(), priceAwards.ToArray(), medicineHardRewards.ToArray());
                    dialog.Open();
                }
            }

            // Saves right after granting, so the purchased rewards are stored at once.
            SaveHandler.Module.Save("PaymentPurchased");

            TuneHandler.Instance.TrackPurchase(product.definition.id, product.metadata.localizedPrice, product.metadata.isoCurrencyCode);

            TrackingHandler.Instance.Track(product.definition.id);

            if (PurchasedSuccessfully != null)
            {
                PurchasedSuccessfully();
            }
        }

        private void OnPaymentInitialized()
        {
            PaymentIsInitialized = true;
            Debug.Log("Payment successfully initialized");
        }

        private void OnPaymentError(string msg)
        {
            IsPurchasing = false;

            if (PurchasedCancelled != null)
            {
                PurchasedCancelled();
            }
        }

        /// <summary>
        /// A second call while a purchase is pending returns without effect. PurchaseRequested
        /// fires after the module has been asked to buy.
        /// </summary>
        public void Purchase(string package)
        {
            if (IsPurchasing)
            {
                return;
            }
            IsPurchasing = true;

            IPaymentModule module = ModuleManager.GetModule<IPaymentModule>();
            module.Purchase(package);

            if (PurchaseRequested != null)
            {
                PurchaseRequested();
            }
        }

        private void OnDestroy()
        {
            ModuleManager.UnregisterModule<IPaymentModule>();
            IsPurchasing = false;

            if (PurchasedCancelled != null)
            {
                PurchasedCancelled();
            }
        }

        /// <summary>
        /// Clears IsPurchasing and raises PurchasedCancelled right after asking the module to
        /// restore; it does not wait for a result. Restored products come back through
        /// OnPaymentSuccessfully.
        /// </summary>
        public void RestorePurchases()
        {
            IsRestoring = true;
            IPaymentModule module = ModuleManager.GetModule<IPaymentModule>();
            module.RestorePurchases();

            IsPurchasing = false;
            if (PurchasedCancelled != null)
            {
                PurchasedCancelled();
            }
        }

        public Product GetProduct(string packageId)
        {
            return module.GetProduct(packageId);
        }

        /// <summary>
        /// Creates a female doctor with the "OfficeLady_1" look and upgrades each non-null
        /// attribute once.
        /// </summary>
        private DoctorData RecieveFirstPaymentItem()
        {
            DoctorData item = NPCFactory.CreateDoctorData(NPCGenders.Female, "OfficeLady_1", true);
            // Level it up for free once
            foreach (NonPlayerCharacter.Doctors.Attribute attribute in item.Attributes)
            {
                if (attribute != null)
                {
                    attribute.Upgrade();
                }
            }

            return item;
        }
    }
}
