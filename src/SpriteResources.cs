/*
 * Loads and caches UI sprites and materials from Resources through one lazily created instance.
 * GetFromPath is the base cache, keyed by resource path. The entries list, the nested Entry class
 * and most typed getters build paths and go through it, and several getters also keep their own
 * dictionaries keyed by name. The doctor property getters call Resources.Load directly and cache
 * only in misc. GetFromPath and those getters store a missing resource as null, so later calls
 * return null without loading again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SpriteResources
{
  private static SpriteResources unique;
  private Material blackAndWhiteShader;
  private Material overlayShader;
  /// <summary>
  /// Each Sprites value maps to one path; Get searches this list linearly and takes the first
  /// match. TreatmentTime and RecoveryTime share a path, so both end up with the same cached
  /// sprite.
  /// </summary>
  private readonly List<Entry> entries = new List<Entry>
  {
    new Entry(Sprites.Experience, "Art/HUD/icon_XP"),
    new Entry(Sprites.SoftCurrency, "Art/HUD/icon_Coin"),
    new Entry(Sprites.HardCurrency, "Art/HUD/icon_Premium"),
    new Entry(Sprites.Books, "Art/icon_training"),
    new Entry(Sprites.Inventory, "Art/HUD/icon_btn_inventory"),
    new Entry(Sprites.PinActivity, "Art/Pins/pin_activity"),
    new Entry(Sprites.PinUnknownTreatment, "Art/Pins/pin_treatment_unknown"),
    new Entry(Sprites.MedicineQuality1, "Art/MedicineCabinet/icon_Level_1"),
    new Entry(Sprites.MedicineQuality2, "Art/MedicineCabinet/icon_Level_2"),
    new Entry(Sprites.MedicineQuality3, "Art/MedicineCabinet/icon_Level_3"),
    new Entry(Sprites.MedicineProductionSlotBackgroundLocked, "Art/Pharmacy/BG_Production_AddSlot"),
    new Entry(Sprites.MedicineProductionSlotBackgroundUnlocked, "Art/Pharmacy/BG_Production"),
    new Entry(Sprites.MedicineProductionSlotBackgroundFinished, "Art/Pharmacy/BG_Production_Finished"),
    new Entry(Sprites.TreatmentTime, "Art/icn_Time"),
    new Entry(Sprites.RecoveryTime, "Art/icn_Time"),
    new Entry(Sprites.UnknownRoomIcon, "Art/RoomIcons/icon_investigation"),
    new Entry(Sprites.MedShopPackage0, "Art/MedShop/img_shop_0"),
    new Entry(Sprites.MedShopPackage1, "Art/MedShop/img_shop_1"),
    new Entry(Sprites.MedShopPackage2, "Art/MedShop/img_shop_2"),
    new Entry(Sprites.MedShopPackage3, "Art/MedShop/img_shop_3"),
    new Entry(Sprites.MedShopPackage4, "Art/MedShop/img_shop_4"),
    new Entry(Sprites.MedShopPackage5, "Art/MedShop/img_shop_5"),
    new Entry(Sprites.MedicineBackgroundNotAvailable, "Art/MedicineCabinet/bg_medicine_normal_empty"),
    new Entry(Sprites.MedicineBackgroundAvailable, "Art/MedicineCabinet/bg_medicine_normal"),
    new Entry(Sprites.MedicineBackgroundBest, "Art/MedicineCabinet/bg_medicine_prem"),
    new Entry(Sprites.TrainingIcon, "Art/Icons/DoctorTabs/icon_TabTraining"),
    new Entry(Sprites.AngryIcon, "Art/Icon_ThunderCloud"),
    new Entry(Sprites.Sparkle, "Art/FirstPayment/sparkle"),

    new Entry(Sprites.BtnStandardActive, "Art/Buttons/btn_SquareBigGreenPressed"),
    new Entry(Sprites.BtnStandardInactive, "Art/Buttons/btn_SquareBigGreenDefault"),
    new Entry(Sprites.StarWhite, "Art/StarDoctorLevelWhite"),
    new Entry(Sprites.EyeCatcherYellow, "Art/Icons/BG_EyeCatcher_Yellow"),
    new Entry(Sprites.EyeCatcherBlue, "Art/Icons/BG_EyeCatcher"),
    };

    /// <summary>
    /// Keyed by the same raw quest condition strings as the QuestNavigation table. GetQuestIcon
    /// indexes it directly, so a condition missing here throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<string, string> questIconNamePathMapping = new Dictionary<string, string>
  {
      { "diseaseObserved", "Art/RoomIcons/icon_observation" },
      { "diseaseTreated", "Art/Quests/icon_DiseaseTreated" },
      { "DoctorsCare", "Art/RoomIcons/icon_break" },
      { "DoctorsHire", "Art/Quests/icon_DoctorHire" },
      { "DoctorsTrain", "Art/Quests/icon_DoctorTrained" },
      { "medicineProduced", "Art/Quests/icon_MedicineProduced" },
      { "medicineUsed", "Art/Quests/icon_MedicineUsed" },
      { "roomBuild" , "Art/Quests/icon_RoomBuild" },
      { "ActivityPins" , "Art/Quests/icon_ActivityPins" }
  };

  private Dictionary<string, Sprite> medicines = new Dictionary<string, Sprite>();
  private Dictionary<string, Sprite> diseases = new Dictionary<string, Sprite>();
  private Dictionary<string, Sprite> diseaseQualities = new Dictionary<string, Sprite>();
  private Dictionary<string, Sprite> roomIcons = new Dictionary<string, Sprite>();
  private Dictionary<string, Sprite> careerIcons = new Dictionary<string, Sprite>();
  private Dictionary<string, Sprite> shopPackageIcons = new Dictionary<string, Sprite>();
  private Dictionary<string, Sprite> avatars = new Dictionary<string, Sprite>();
  private Dictionary<string, Sprite> spritesFromPath = new Dictionary<string, Sprite>();
  private Dictionary<Tints, Sprite> slotBackgrounds = new Dictionary<Tints, Sprite>();
  /// <summary>
  /// Holds fill bars, quest icons and doctor property sprites. Each kind uses its own key prefix,
  /// so they share one dictionary without collisions.
  /// </summary>
  private Dictionary<string, Sprite> misc = new Dictionary<string, Sprite>();

  SpriteResources() { }

  /// <summary>
  /// Created on first access; the constructor is private, so this is the only way to get an
  /// instance.
  /// </summary>
  public static SpriteResources Instance
  {
    get
    {
      if (SpriteResources.unique == null)
        SpriteResources.unique = new SpriteResources();

      return SpriteResources.unique;
    }
  }

  public Sprite GetFromPath(string path)
  {
    Sprite sprite;
    // A missing resource loads as null and is cached as null, so later calls skip Resources.Load
    // for that path.
    if (!spritesFromPath.TryGetValue(path, out sprite))
    {
      sprite = Resources.Load<Sprite>(path);
      spritesFromPath.Add(path, sprite);
    }

    return sprite;
  }
  public Sprite Get(Sprites sprite)
  {
    Entry entry = entries.Where(e => e.Key == sprite).FirstOrDefault();
    if (entry == null)
    {
      throw new ArgumentException("Unable to find a entry for " + sprite, "name");
    }

    return entry.Sprite();
  }

  public Sprite Get(string name)
  {
    name = name.ToLower();

    // Compares case-insensitively against the enum member names, so "softcurrency" finds
    // Sprites.SoftCurrency; the first match wins.
    Entry entry = entries.Where(e => e.Key.ToString().ToLower().Equals(name)).FirstOrDefault();
    if (entry == null)
    {
      throw new ArgumentException("Unable to find a entry for " + name, "name");
    }
    return entry.Sprite();
  }

  public Sprite GetMedicine(string name)
  {
    // Lowercases and strips every "med_", so "MED_Foo" is cached under "foo" and loaded from
    // Art/Medicines/icon_foo.
    name = name.ToLower().Replace("med_", string.Empty);

    Sprite medicine;
    if (!medicines.TryGetValue(name, out medicine))
    {
      medicine = GetFromPath("Art/Medicines/icon_" + name);
      medicines.Add(name, medicine);
    }

    return medicine;
  }

  public Sprite GetDisease(string name)
  {
    Sprite disease;
    if (!diseases.TryGetValue(name, out disease))
    {
      disease = GetFromPath("Art/Diseases/icon_" + name);
      diseases.Add(name, disease);
    }

    return disease;
  }

  public Sprite GetAvatar(NonPlayerCharacter.NPCData data)
  {
    Sprite avatar;
    // The cache key is the data type's name without "Data" plus the skin, so a DoctorData with
    // skin "a" gives "Doctor.a". Doctors load from Staff; other data with Age 0 load from
    // Patients, and any other age loads from Children.
    string key = data.GetType().Name.Replace("Data", string.Empty) + "." + data.Skin;
    if (!avatars.TryGetValue(key, out avatar))
    {
      string path = "";
      if (data is NonPlayerCharacter.DoctorData)
      {
        path = "Avatars/Staff/";
      }
      else if (data.Age == 0)
      {
        path = "Avatars/Patients/";
      }
      else
      {
        path = "Avatars/Children/";
      }
      avatar = GetFromPath(path + data.Skin);
      avatars.Add(key, avatar);
    }

    return avatar;
  }

  public Sprite GetDiseaseBackground(int quality)
  {
    // Quality 2 gives the key disease_bg_quality_2, loaded from Art/RoomUI/disease_bg_quality_2.
    string key = string.Format("disease_bg_quality_{0}", quality);

    Sprite bg;
    if (!diseaseQualities.TryGetValue(key, out bg))
    {
      bg = GetFromPath("Art/RoomUI/" + key);
      diseaseQualities.Add(key, bg);
    }

    return bg;
  }

  public Sprite GetRoomIcon(string name)
  {
    Sprite icon;
    if (!roomIcons.TryGetValue(name, out icon))
    {
      icon = GetFromPath("Art/RoomIcons/icon_" + name);
      roomIcons.Add(name, icon);
    }

    return icon;
  }

  public Sprite GetCareerIcon(string name)
  {
    Sprite icon;
    // The cache key is lowercased but the path keeps the caller's casing, so the first call for a
    // name decides which path is loaded for all its casings.
    if (!careerIcons.TryGetValue(name.ToLower(), out icon))
    {
      icon = GetFromPath("Art/Achievements/icon_ach_" + name);
      careerIcons.Add(name.ToLower(), icon);
    }

    return icon;
  }

  public Sprite GetShopPackageIcon(string type, int id)
  {
    Sprite icon;
    string filePath = string.Empty;
    string pngName = string.Empty;

    switch (type)
    {
      case "medicine":
        filePath = "Art/MedShop/";
        pngName = "img_shop_{0}";
        break;
      case "hardcurrency":
        filePath = "Art/Shop/";
        pngName = "IMG_PaymentShop_Premium_{0}";
        break;
      case "softcurrency":
        filePath = "Art/Shop/";
        pngName = "IMG_PaymentShop_Coins_{0}";
        break;
      case "books":
        filePath = "Art/Shop/";
        pngName = "IMG_PaymentShop_Training_{0}";
        break;
      case "boosters":
        filePath = "Art/Shop/";
        pngName = "IMG_PaymentShop_Booster_{0}";
        break;
    }

    // Ids other than 1 and 5 shift down by one, so type "softcurrency" with id 3 gives the key
    // IMG_PaymentShop_Coins_2 under Art/Shop/. The cache key leaves out the folder, which works
    // because each type has its own file prefix.
    if (id == 1) // this one is no medicine package, but the premium one; therefore: 4 (EDGE CASE)
      id = 4;
    else if (id == 5) // gah, again, the premium package is called BestMedicinePackage! (EDGE CASE)
      id = id;
    else
      id--;

    string key = string.Format(pngName, id);
    if (!shopPackageIcons.TryGetValue(key, out icon))
    {
      icon = GetFromPath(filePath + key);
      shopPackageIcons.Add(key, icon);
    }

    return icon;
  }

  public Sprite GetSlotBackground(Tints slot)
  {
    if (!slotBackgrounds.ContainsKey(slot))
    {
      // The enum name is appended, so Tints.Yellow loads Art/Backgrounds/background_SlotYellow.
      slotBackgrounds.Add(slot, Instance.GetFromPath("Art/Backgrounds/background_Slot" + slot));
    }

    return slotBackgrounds[slot];
  }

  public Sprite GetFillBarFill(Tints tint)
  {
    string key = "FillBarFill" + tint;

    if (!misc.ContainsKey(key))
    {
      // Only Yellow and Green have assets, and Green uses the blue bar fill.
      switch (tint)
      {
        case Tints.Yellow:
          misc.Add(key, Instance.GetFromPath("Art/Quests/bar_fill_yellow_middle"));
          break;
        case Tints.Green:
          misc.Add(key, Instance.GetFromPath("Art/Quests/bar_fill_blue_middle"));
          break;
        default:
          Debug.LogError("Unknown tint '" + tint + "' for fillbar fill!");
          break;
      }
    }

    return misc[key];
  }

  public Sprite GetQuestIcon(string condition)
  {
    // The cache key runs the condition through FromUnderscoreToCamelCase, while the path lookup
    // uses the condition as given.
    string key = "QuestIcon" + condition.FromUnderscoreToCamelCase();

    if (!misc.ContainsKey(key))
    {
      misc.Add(key, Instance.GetFromPath(questIconNamePathMapping[condition]));
    }

    return misc[key];
  }

  public Sprite GetDoctorPropertyIcon(string type)
  {
    // If anything in the try block throws, the type string is treated as a room name and the room
    // icon with that name is returned instead.
    try
    {
      var attribute = type.ToEnum<NonPlayerCharacter.Doctors.Attributes>();

      string key = "doctorAttributeIcon" + attribute;
      if (!misc.ContainsKey(key))
      {
        // Loaded straight through Resources.Load, so this sprite is cached only in misc and not in
        // spritesFromPath.
        misc.Add(key, Resources.Load<Sprite>("Art/Icons/DoctorAttributes/icon_Attribute" + attribute));
      }

      return misc[key];
    }
    catch (Exception)
    {
      return GetRoomIcon(type);
    }
  }

  public Sprite GetDoctorPropertyBackground(string type)
  {
    string key = string.Empty;
    string path = string.Empty;
    // Every type that isn't an attribute shares one specification key and background.
    try
    {
      var attribute = type.ToEnum<NonPlayerCharacter.Doctors.Attributes>();
      key = "doctorAttributeBackground" + attribute;
      path = "Art/Backgrounds/background_Attribute" + attribute;
    }
    catch (Exception)
    {
      key = "doctorSpecificationBackground";
      path = "Art/Backgrounds/background_Specification";
    }

    if (!misc.ContainsKey(key))
    {
      misc.Add(key, Resources.Load<Sprite>(path));
    }

    return misc[key];
  }

  public Sprite GetDoctorPropertyFill(string type)
  {
    string key = string.Empty;
    string path = string.Empty;
    // As with the background, any non-attribute type falls back to the single specification fill.
    try
    {
      var attribute = type.ToEnum<NonPlayerCharacter.Doctors.Attributes>();
      key = "doctorAttributeFill" + attribute;
      path = "Art/DoctorDialogs/fill_Attribute" + attribute;
    }
    catch (Exception)
    {
      key = "doctorSpecificationFill";
      path = "Art/DoctorDialogs/fill_Specification";
    }

    if (!misc.ContainsKey(key))
    {
      misc.Add(key, Resources.Load<Sprite>(path));
    }

    return misc[key];
  }

  public Material GetBlackAndWhiteShader()
  {
    // Only a loaded material is kept; if Resources.Load returns null, the next call tries again.
    if (blackAndWhiteShader == null)
      blackAndWhiteShader = Resources.Load<Material>("Materials/UIBlackWhite");

    return blackAndWhiteShader;
  }

    public Material GetOverlayShader()
    {
        // Loaded on first use and retried while still null, like the black-and-white material.
        if (overlayShader == null)
            overlayShader = Resources.Load<Material>("Materials/UIOverlay");

        return overlayShader;
    }

    public Sprite GetBoostIcon(Boosts boost)
  {
    // Each boost maps to a fixed path loaded through GetFromPath; any other value returns null.
    switch (boost)
    {
      case Boosts.AutoPin:
        return GetFromPath("Art/Booster/Booster_Icon_PinClicker");
      case Boosts.Money:
        return GetFromPath("Art/Booster/Booster_Icon_ExamineCoins");
      case Boosts.PowerPin:
        return GetFromPath("Art/Booster/Booster_Icon_MorePowerPins");
      case Boosts.Time:
        return GetFromPath("Art/Booster/Booster_Icon_ExamineTime");
      default:
        return null;
    }
  }

  /// <summary>
  /// Holds one Sprites key and its path, and loads the sprite lazily the first time Sprite is
  /// called.
  /// </summary>
  private class Entry
  {
    private string path;
    private Sprite sprite;

    public Entry(Sprites key, string path)
    {
      this.Key = key;
      this.path = path;
    }

    public Sprites Key { get; private set; }


    public Sprite Sprite()
    {
      // A null sprite sends the call to GetFromPath again, which returns its cached value for the
      // path, null included.
      if (sprite == null)
      {
        sprite = Instance.GetFromPath(path);
      }

      return sprite;
    }
  }
}
