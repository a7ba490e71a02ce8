/*
 * A singleton Unity component that registers every game sound under an enum name with a Resources
 * path, loads clips on first use and plays each one through its own AudioSource. Effects usually
 * go through a queue: InvokeSound adds a SoundEntry to toPlay, FixedUpdate counts down its delay,
 * and the static ShallPlay event hands it to OnShallPlay, which calls Play. Music and NPC sounds
 * call Play directly. Every live source is kept in currentSounds, and non-looped ones are
 * destroyed by a coroutine once their clip ends. Initialize must run before any lookup, because
 * the registry is empty until then. Music and effects are told apart only by whether the clip name
 * contains "BGM".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelnoLor;
using PelnoLor.Core;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    /// <summary>
    /// Set lazily by Instance; nothing else in this class assigns it.
    /// </summary>
    private static SoundManager _instance;
    /// <summary>
    /// Requests whose delay has not yet elapsed. FixedUpdate ticks them and removes them once they
    /// have fired.
    /// </summary>
    private readonly List<SoundEntry> toPlay = new List<SoundEntry>();
    /// <summary>
    /// Guards Initialize against running twice, which would add every sound again and subscribe to
    /// ShallPlay and LeveledUp a second time.
    /// </summary>
    private bool loaded;
    /// <summary>
    /// The track that InvokeMusic plays. Initialize sets it to BGM_1, and each level-up switches it
    /// between BGM_1 and BGM_2.
    /// </summary>
    private Sounds currentBGM;

    /// <summary>
    /// Lookups compare Sound.Name with a member's ToString(), and InvokeNPCSound builds member
    /// names from strings. Renaming a member therefore breaks those string-built names too.
    /// </summary>
    public enum Sounds
    {
        BGM_Intro, // BGM_01
        BGM_1, // BGM_02
        BGM_2, // BGM_03
        BGM_Menu, // BGS

        GuideIn,
        GuideOut,
        SpeachIn,

        HandIn,

        Second,
        ActivityIn,
        ActivityOut,
        Clock,

        Collectibles,
        BuildRoom,
        StarAnim,

        AddDoctorButton,

        WalkingDoctor,

        PatientFit,
        PatientDoesntFit,
        DoorOpen,
        DoorClose,
        MedicinePinAppears,
        MedicineUsed,
        EnclosedPinAppears,
        EnclosedPinDisappears,
        XP,
        Coins,
        PharmacyProducing,
        BreakPinAppears,
        BreakPinDisappears,

        CollectiblePanelIn,
        CollectiblePanelOut,

        PopupIn,
        PopupOut,
        InformationIn,
        InformationOut,

        SettingsButton,

        SolidTabPressed,
        MovingTabPressed,

        QuestPanelIn,
        QuestPanelOut,

        MenuButtonsIn,
        MenuButtonsOut,

        SubMenuIn,

        XPInfoIn,
        XPInfoOut,

        NPCInfoPanelIn,

        ButtonCash,
        
        /// <summary>
        /// InvokeNPCSound reaches these by composing the age, the action and the gender, for
        /// example "AdultStepsFemale". Child names carry no gender suffix.
        /// </summary>
        AdultJoyFemale,
        AdultJoyMale,
        AdultSitDownFemale,
        AdultSitDownMale,
        AdultStandUpFemale,
        AdultStandUpMale,
        AdultStepsFemale,
        AdultStepsMale,
        
        ChildJoy,
        ChildSitDown,
        ChildStandUp,
        ChildSteps,

        general_medical_practice,
        doc_childrens_ward,
        doc_dentistry,
        doc_dermatology,
        doc_ent,
        doc_general_medical_practice,

        /// <summary>
        /// InvokeNPCSound reaches these by animation name. A bare "golf" maps to golf1, and any
        /// other name containing "golf" is used as it stands.
        /// </summary>
        golf1,
        golf2,
        golf3,
        golf4,

        PlayerLevelUpIn,
        PlayerLevelUpOut,

        Star1,
        Star2,
        Star3,
        Star4,
        Star5,
        Star6,
        
        NotEnoughPopup,

        CabinetMedicinesIn,
        Elixir,
        ClockBar,
        LobbyDoorOpen,
        LobbyDoorClose,
        SubMenuOut,
        ButtonDoctor,

        OnRoomReady

    }

    /// <summary>
    /// Pairs a name with a Resources path and keeps the loaded clip once the first access has
    /// loaded it.
    /// </summary>
    private class Sound
    {
        private readonly string path;
        private AudioClip clip;

        public Sound(string name, string path)
        {
            this.Name = name;
            this.path = path;
        }

        public Sound(Sounds name, string path)
        {
            this.Name = name.ToString();
            this.path = path;
        }

        public string Name { get; private set; }

        public AudioClip Clip
        {
            get
            {
                // While the clip is still null, each access tries the load again. A missing asset
                // therefore logs an error and returns null on every access.
                if (clip == null) clip = Resources.Load<AudioClip>(path);
                if (clip == null)
                    Debug.LogError(
                        "[SoundManager.Clip : Unable to load audio clip '" + Name + "' at path '" + path + "'!]");
                return clip;
            }
        }
    }

    /// <summary>
    /// A delayed play request. Tick lowers the delay and raises ShallPlay once it reaches zero or
    /// below.
    /// </summary>
    private class SoundEntry
    {
        public delegate void Play(SoundEntry entry);

        private float delay;

        public SoundEntry(AudioClip clip, bool looped = false)
        {
            this.delay = 0f;
            this.Clip = clip;
            this.Looped = looped;
        }

        public SoundEntry(AudioClip clip, float delay, bool looped = false)
        {
            this.delay = delay;
            this.Clip = clip;
            this.Looped = looped;
        }

        public AudioClip Clip { get; private set; }
        public bool Looped { get; private set; }
        /// <summary>
        /// True once the delay has run out. A new entry with delay 0 already counts as outdated
        /// before its first Tick.
        /// </summary>
        public bool Outdated => delay <= 0f;

        /// <summary>
        /// A static event shared by all entries. Every subscribed manager receives every entry;
        /// Initialize subscribes and OnDestroy unsubscribes.
        /// </summary>
        public static event Play ShallPlay;

        /// <summary>
        /// Example: with a delay of 0.05 and steps of 0.02, the delay goes 0.03, 0.01, -0.01, so
        /// the entry fires on the third tick. FixedUpdate removes it in the same step, so it fires
        /// only once.
        /// </summary>
        public void Tick(float deltaTime)
        {
            delay -= deltaTime;
            if (delay <= 0f)
                if (ShallPlay != null)
                    ShallPlay(this);
        }
    }

    /// <summary>
    /// Filled once by Initialize. Every lookup is a linear search by name that takes the first
    /// match.
    /// </summary>
    private readonly List<Sound> sounds = new List<Sound>();
    /// <summary>
    /// Sources created by Play on this GameObject. Destroyed entries remain here as Unity nulls
    /// until CleanUp removes them.
    /// </summary>
    private readonly List<AudioSource> currentSounds = new List<AudioSource>();

    /// <summary>
    /// Set by TurnVolumeOn. While it is true, FixedUpdate raises effect volumes step by step.
    /// </summary>
    private bool isFading = false;
    
    /// <summary>
    /// While false, Play starts new effect sources at volume 0. It becomes true only when a fade
    /// finishes, so effects stay silent until TurnVolumeOn has run and a fade has completed.
    /// </summary>
    private bool effectsEnabled = false;

    /// <summary>
    /// Creates a GameObject parented to Camera.main on first access, so a main camera must exist.
    /// It does not call Initialize.
    /// </summary>
    public static SoundManager Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("SoundManager");
                go.transform.SetParent(Camera.main.transform);
                _instance = go.AddComponent<SoundManager>();
            }
            return _instance;
        }
    }

    public bool IsMusicEnabled
    {
        // Stored in the save module and true by default.
        get { return SaveHandler.Module.Get("IsMusicEnabled", true); }
        set
        {
            SaveHandler.Module.Set("IsMusicEnabled", value);
            // Turning music on restarts the current track. Turning it off calls StopAll, which
            // destroys effect sources as well as music.
            if (value)
                InvokeMusic();
            else
                StopAll();
        }
    }

    public bool IsSoundEnabled
    {
        get { return SaveHandler.Module.Get("IsSoundEnabled", true); }
        set
        {
            SaveHandler.Module.Set("IsSoundEnabled", value);
            if (!value)
            {
                // Unity defers Destroy to the end of the frame. The CleanUp call below therefore
                // does not yet remove these sources; a later FixedUpdate does.
                foreach (AudioSource aSource in currentSounds.Where(aSource => !aSource.clip.name.Contains("BGM")))
                    Destroy(aSource);
                CleanUp();
            }
        }
    }

    public void Initialize()
    {
        // A second call returns here, so the registry and the subscriptions are not duplicated.
        if (loaded) return;

        SoundEntry.ShallPlay += OnShallPlay;

        // The BGM_Menu clip name has no "BGM" in it, so the volume, mute and fade code treats it
        // as an effect.
        sounds.AddRange(
            new List<Sound>
                {
                    new Sound(Sounds.BGM_Intro, "Sounds/bgm/KH_BGM_01"),
                    new Sound(Sounds.BGM_1, "Sounds/bgm/KH_BGM_02"),
                    new Sound(Sounds.BGM_2, "Sounds/bgm/KH_BGM_03"),

                    new Sound(Sounds.BGM_Menu, "Sounds/fx/BGSFX"),

                    new Sound(Sounds.GuideIn, "Sounds/fx/tutorial_01"),
                    new Sound(Sounds.GuideOut, "Sounds/fx/tutorial_03"),
                    new Sound(Sounds.SpeachIn, "Sounds/fx/tutorial_02"),
                    new Sound(Sounds.HandIn, "Sounds/fx/glove"),

                    new Sound(Sounds.Second, "Sounds/fx/second"),
                    new Sound(Sounds.ActivityIn, "Sounds/fx/time_reducer_button_in"),
                    new Sound(Sounds.ActivityOut, "Sounds/fx/time_reducer_button_out"),
                    new Sound(Sounds.Clock, "Sounds/fx/clock"),

                    new Sound(Sounds.Collectibles, "Sounds/fx/elements_flying"),
                    new Sound(Sounds.BuildRoom, "Sounds/fx/build"),
                    new Sound(Sounds.StarAnim, "Sounds/fx/3stars"),

                    new Sound(Sounds.AddDoctorButton, "Sounds/fx/doctor_new"),

                    new Sound(Sounds.WalkingDoctor, "Sounds/fx/doctor_line"),

                    new Sound(Sounds.PatientFit, "Sounds/fx/room_green_light"),
                    new Sound(Sounds.PatientDoesntFit, "Sounds/fx/room_gray_light"),
                    new Sound(Sounds.DoorOpen, "Sounds/fx/door_open"),
                    new Sound(Sounds.DoorClose, "Sounds/fx/door_close"),
                    new Sound(Sounds.MedicinePinAppears, "Sounds/fx/cup_in"),
                    new Sound(Sounds.MedicineUsed, "Sounds/fx/element_selection"),
                    new Sound(Sounds.EnclosedPinAppears, "Sounds/fx/check_in"),
                    new Sound(Sounds.EnclosedPinDisappears, "Sounds/fx/check_out"),
                    new Sound(Sounds.XP, "Sounds/fx/band-aid_flying"),
                    new Sound(Sounds.Coins, "Sounds/fx/coins_flying"),
                    new Sound(Sounds.PharmacyProducing, "Sounds/fx/quackery"),
                    new Sound(Sounds.BreakPinAppears, "Sounds/fx/coffe_in"),
                    new Sound(Sounds.BreakPinDisappears, "Sounds/fx/coffe_out"),

                    new Sound(Sounds.CollectiblePanelIn, "Sounds/fx/inventory_bar_in"),
                    new Sound(Sounds.CollectiblePanelOut, "Sounds/fx/inventory_bar_out"),

                    new Sound(Sounds.PopupIn, "Sounds/fx/popup_01_in"),
                    new Sound(Sounds.PopupOut, "Sounds/fx/popup_01_out"),
                    new Sound(Sounds.InformationIn, "Sounds/fx/popup_02_in"),
                    new Sound(Sounds.InformationOut, "Sounds/fx/popup_02_out"),

                    new Sound(Sounds.SettingsButton, "Sounds/fx/button_settings"),

                    new Sound(Sounds.SolidTabPressed, "Sounds/fx/menu_tab_01"),
                    new Sound(Sounds.MovingTabPressed, "Sounds/fx/menu_tab_02"),

                    new Sound(Sounds.QuestPanelIn, "Sounds/fx/trim_diseases_in"),
                    new Sound(Sounds.QuestPanelOut, "Sounds/fx/trim_diseases_out"),

                    new Sound(Sounds.MenuButtonsIn, "Sounds/fx/menu_buttons_in"),
                    new Sound(Sounds.MenuButtonsOut, "Sounds/fx/menu_buttons_out"),

                    new Sound(Sounds.SubMenuIn, "Sounds/fx/submenu_popup"),

                    new Sound(Sounds.XPInfoIn, "Sounds/fx/band-aid_message_in"),
                    new Sound(Sounds.XPInfoOut, "Sounds/fx/band-aid_message_out"),

                    new Sound(Sounds.NPCInfoPanelIn, "Sounds/fx/chose_room"),
                    new Sound(Sounds.ButtonCash, "Sounds/fx/button_cash"),
                    
                    new Sound(Sounds.AdultJoyFemale, "Sounds/fx/adult_joy_female"),
                    new Sound(Sounds.AdultJoyMale, "Sounds/fx/adult_joy_male"),
                    new Sound(Sounds.AdultSitDownFemale, "Sounds/fx/adult_sit_down_female"),
                    new Sound(Sounds.AdultSitDownMale, "Sounds/fx/adult_sit_down_male"),
                    new Sound(Sounds.AdultStandUpFemale, "Sounds/fx/adult_stand_up_female"),
                    new Sound(Sounds.AdultStandUpMale, "Sounds/fx/adult_stand_up_male"),
                    new Sound(Sounds.AdultStepsFemale, "Sounds/fx/adult_steps_female"),
                    new Sound(Sounds.AdultStepsMale, "Sounds/fx/adult_steps_male"),
                    
                    new Sound(Sounds.ChildJoy, "Sounds/fx/child_joy"),
                    new Sound(Sounds.ChildSitDown, "Sounds/fx/child_sit_down"),
                    new Sound(Sounds.ChildStandUp, "Sounds/fx/child_stand_up"),
                    new Sound(Sounds.ChildSteps, "Sounds/fx/child_steps"),
                    
                    new Sound(Sounds.general_medical_practice, "Sounds/fx/general_medical_practice"),
                    new Sound(Sounds.doc_childrens_ward, "Sounds/fx/childrens_ward"),
                    new Sound(Sounds.doc_dentistry, "Sounds/fx/dentistry"),
                    new Sound(Sounds.doc_dermatology, "Sounds/fx/dermatology"),
                    new Sound(Sounds.doc_ent, "Sounds/fx/ent"),
                    new Sound(Sounds.doc_general_medical_practice, "Sounds/fx/general_medical_pract"),

                    new Sound(Sounds.golf1, "Sounds/fx/golf1"),
                    new Sound(Sounds.golf2, "Sounds/fx/golf2"),
                    new Sound(Sounds.golf3, "Sounds/fx/golf3"),
                    new Sound(Sounds.golf4, "Sounds/fx/golf4"),

                    new Sound(Sounds.PlayerLevelUpIn, "Sounds/fx/levelup_in"),
                    new Sound(Sounds.PlayerLevelUpOut, "Sounds/fx/levelup_out"),
                    
                    new Sound(Sounds.Star1, "Sounds/fx/star_01"),
                    new Sound(Sounds.Star2, "Sounds/fx/star_02"),
                    new Sound(Sounds.Star3, "Sounds/fx/star_03"),
                    new Sound(Sounds.Star4, "Sounds/fx/star_04"),
                    new Sound(Sounds.Star5, "Sounds/fx/star_05"),
                    new Sound(Sounds.Star6, "Sounds/fx/star_06"),
                    
                    new Sound(Sounds.NotEnoughPopup, "Sounds/fx/popup_03"),

                    new Sound(Sounds.CabinetMedicinesIn, "Sounds/fx/popup_elements"),
                    new Sound(Sounds.Elixir, "Sounds/fx/elixir_flying"),
                    new Sound(Sounds.ClockBar, "Sounds/fx/clock_bar"),
                    new Sound(Sounds.LobbyDoorOpen, "Sounds/fx/sliding_door_open"),
                    new Sound(Sounds.LobbyDoorClose, "Sounds/fx/sliding_door_close"),
                    new Sound(Sounds.SubMenuOut, "Sounds/fx/submenu_popup_out"),
                    new Sound(Sounds.ButtonDoctor, "Sounds/fx/button_doctor"),
                    
                    new Sound(Sounds.OnRoomReady, "Sounds/fx/OnRoomReady")
                });

        // The intro goes through the effect queue as a one-shot. It plays only if sound is enabled
        // as well, because InvokeSound checks IsSoundEnabled.
        if (IsMusicEnabled)
            InvokeSound(Sounds.BGM_Intro);
        // BGM_1 is only selected here; it starts when InvokeMusic is called.
        currentBGM = Sounds.BGM_1;
        // GameController.Instance.Player must already exist when Initialize runs.
        GameController.Instance.Player.LeveledUp += OnPlayerLeveledUp;

        loaded = true;
    }

    /// <summary>
    /// Stops the current track and switches between BGM_1 and BGM_2. The new track does not start
    /// until InvokeMusic is called.
    /// </summary>
    public void OnPlayerLeveledUp(Player player)
    {
        StopSound(currentBGM);
        currentBGM = currentBGM.Equals(Sounds.BGM_1) ? Sounds.BGM_2 : Sounds.BGM_1;
    }

    public void InvokeMusic()
    {
        if (!IsMusicEnabled) return;
        Sound music = sounds.Where(s => s.Name.Equals(currentBGM.ToString())).FirstOrDefault();
        if (music == null)
        {
            // Reached when currentBGM is not in the registry, which is the case before Initialize
            // has run.
            throw new Exception();
        }
        else
        {
            // If a source already holds this clip, AudioSource.Play restarts it from the
            // beginning. Otherwise a new looped source is created directly, without the queue or
            // the IsSoundEnabled check.
            AudioSource aSource = currentSounds.Where(aSrc => aSrc.clip.Equals(music.Clip)).FirstOrDefault();
            if (aSource == null)
                aSource = Play(music.Clip, true);
            else
                aSource.Play();
        }
    }

    /// <summary>
    /// Unlike InvokeSound(Sounds), this skips the IsPlaying check, so copies of the same sound can
    /// overlap. It plays with no delay and no loop.
    /// </summary>
    public void InvokeSoundMultiple(Sounds name)
    {
        InvokeSound(name.ToString());
    }

    public void InvokeSound(Sounds name, float delay = 0, bool looped = false)
    {
        // IsPlaying sees only sources that already exist. Two calls made before the next
        // FixedUpdate both queue an entry and both play.
        if (!IsPlaying(name))
            InvokeSound(name.ToString(), delay, looped);
    }

    public bool SoundExists(string name)
    {
        Sound snd = sounds.Where(s => s.Name.Equals(name)).FirstOrDefault();
        return snd != null;
    }

    public void InvokeSound(string name, float delay = 0, bool looped = false)
    {
        if (!IsSoundEnabled) return;
        // Throws for an unknown name. The clip is loaded here, when the sound is queued, rather
        // than when it plays.
        Sound sound = sounds.Where(s => s.Name.Equals(name)).FirstOrDefault();
        if (sound == null)
        {
            throw new Exception("Unable to find sound for name '" + name + "'!");
        }
        else
        {
            toPlay.Add(new SoundEntry(sound.Clip, delay, looped));
        }
    }

    /// <summary>
    /// Plays at once without using the queue, then passes the new source and its enum value to the
    /// NPC. Enum.Parse throws if the name is not a Sounds member.
    /// </summary>
    public void PlayNPCSound(NonPlayerCharacter.NPC npc, string name)
    {
        if (!IsSoundEnabled) return;
        Sound sound = sounds.Where(s => s.Name.Equals(name.ToString())).FirstOrDefault();
        if (sound == null)
        {
            throw new Exception("Unable to find NPC sound for name '" + name + "'!");
        }
        else
        {
            Sounds snd = (Sounds)Enum.Parse(typeof(Sounds), name);
            AudioSource aSource = Play(sound.Clip, false);
            npc.OnSoundInvoked(aSource, snd);
        }
    }

    /// <summary>
    /// Turns an animation name into an NPC sound. Nothing plays while npc.SoundReplay is true. This
    /// method only ever sets that flag to true (on "walk"), and the reset to false runs only when
    /// the flag is already false.
    /// </summary>
    public void InvokeNPCSound(NonPlayerCharacter.NPC npc, string animation)
    {
        if (!IsSoundEnabled) return;
        if (npc.SoundReplay) return;
        // The NPC's previous sound is stopped before the golf branch as well.
        if (npc.CurrentSound != null) npc.CurrentSound.Stop();

        // Golf sounds use the normal queue, so the NPC does not receive their source.
        if (animation.ToLower().Contains("golf"))
        {
            if (animation == "golf")
                InvokeSound("golf1");
            else
                InvokeSound(animation);
            return;
        }

        npc.SoundReplay = false;
        string sound = null;
        {
            if (animation == "joy")
                sound = "Joy";
            else if (animation == "sit_idle")
                sound = "SitDown";
            else if (animation == "stand_up")
                sound = "StandUp";
            else if (animation == "walk")
            {
                npc.SoundReplay = true;
                sound = "Steps";
            }
        }

        // Example: an adult female walking gives "AdultStepsFemale", and a child on "sit_idle"
        // gives "ChildSitDown". An animation not listed above plays nothing.
        if (sound != null)
            PlayNPCSound(npc, string.Format("{0}{1}{2}", npc.Data.Age == NonPlayerCharacter.NPCAge.Adult ? "Adult" : "Child", sound, npc.Data.Age == NonPlayerCharacter.NPCAge.Adult ? (npc.Data.Gender == NonPlayerCharacter.NPCGenders.Female ? "Female" : "Male") : string.Empty));
    }

    /// <summary>
    /// Mutes effect sources that exist now and cancels any fade. Because effectsEnabled goes false,
    /// new effects also start silent. Music is left alone.
    /// </summary>
    public void TurnVolumeOff()
    {
        if (isFading) isFading = false;
        foreach (AudioSource s in currentSounds)
            if (!s.clip.name.Contains("BGM"))
                s.volume = 0;
        effectsEnabled = false;
    }

    /// <summary>
    /// Only starts the fade; FixedUpdate raises the volumes.
    /// </summary>
    public void TurnVolumeOn()
    {
        isFading = true;
    }

    /// <summary>
    /// The order of steps matters. Ticking can call Play through ShallPlay, fired entries are then
    /// removed, destroyed sources are pruned, and finally one fade step runs.
    /// </summary>
    private void FixedUpdate()
    {
        toPlay.ForEach(se => se.Tick(Time.fixedDeltaTime));
        toPlay.RemoveAll(se => se.Outdated);

        CleanUp();

        if (isFading)
        {
            bool fadingOver = true;
            foreach (AudioSource s in currentSounds.Where(s => !s.clip.name.Contains("BGM")))
            {
                // From 0, steps of 0.1 reach full volume in about ten fixed steps. A source
                // already at 1 is skipped and does not hold the fade open.
                if (s.volume < 1f) s.volume += 0.1f;
                else continue;
                fadingOver = false;
            }
            // With no effect sources at all, the fade ends on the first step and effectsEnabled
            // becomes true at once.
            isFading = !fadingOver;
            if (!isFading) effectsEnabled = true;
        }
    }

    /// <summary>
    /// Changes only the current track, and only if a source for it exists.
    /// </summary>
    public void SetBackgroundVolume (float volume)
    {
        SetVolume(currentBGM, volume);
    }

    public void SetVolume(Sounds sound, float volume)
    {
        Sound snd = sounds.Where(s => s.Name.Equals(sound.ToString())).FirstOrDefault();
        if (snd == null)
        {
            return;
        }

        // Matches by clip name and adjusts only the first matching source. Other copies keep their
        // volume.
        AudioSource src = currentSounds.Where(se => se.clip.name.Equals(snd.Clip.name)).FirstOrDefault();
        if (src == null)
        {
            return;
        }

        src.volume = volume;
    }

    public bool IsPlaying(Sounds sound)
    {
        Sound snd = sounds.Where(s => s.Name.Equals(sound.ToString())).FirstOrDefault();
        if (snd == null)
        {
            return false;
        }

        // Only the first matching source is checked. A finished one-shot that has not yet been
        // destroyed gives false.
        AudioSource src = currentSounds.Where(se => se.clip.name.Equals(snd.Clip.name)).FirstOrDefault();
        if (src == null)
        {
            return false;
        }

        return src.isPlaying;
    }

    /// <summary>
    /// Destroys every source playing this clip, not just the first one.
    /// </summary>
    public void StopSound(Sounds sound)
    {
        Sound snd = sounds.Where(s => s.Name.Equals(sound.ToString())).FirstOrDefault();
        if (snd == null)
        {
            return;
        }

        // The matches are copied first, so removing them from currentSounds does not change the
        // collection being queried.
        List<AudioSource> sources = new List<AudioSource>();
        sources.AddRange(currentSounds.Where(se => se.clip.name.Equals(snd.Clip.name)).ToList());

        foreach (AudioSource src in sources)
        {
            if (src == null)
                continue;
            if (currentSounds.Contains(src))
                currentSounds.Remove(src);
            Destroy(src);
        }
        
        CleanUp();
    }

    public void StopAll()
    {
        // Only entries whose delay has already run out are dropped, including new zero-delay ones.
        // Entries still counting down stay in the queue and play later.
        toPlay.RemoveAll(se => se.Outdated);
        currentSounds.ForEach(se => Destroy(se));
        currentSounds.Clear();
        CleanUp();
    }

    private void OnDestroy()
    {
        // Without this, the static event would keep pointing at this destroyed manager.
        SoundEntry.ShallPlay -= OnShallPlay;
    }

    private void OnShallPlay(SoundEntry entry)
    {
        // Checked again when the entry fires, so turning sound off cancels entries that are still
        // waiting.
        if (!IsSoundEnabled) return;
        Play(entry.Clip, entry.Looped);
    }

    public float GetClipLength (Sounds sound)
    {
        Sound snd = sounds.Where(s => s.Name.Equals(sound.ToString())).FirstOrDefault();
        if (snd == null)
        {
            // An unregistered sound gives 0. A registered sound whose clip fails to load throws on
            // .length.
            return 0;
        }

        return snd.Clip.length;
    }

    /// <summary>
    /// Each call adds a new AudioSource component to this GameObject. While effectsEnabled is
    /// false, a clip without "BGM" in its name starts at volume 0; any other clip starts at 1.
    /// Errors are logged, and the returned source may be null or only partly set up.
    /// </summary>
    private AudioSource Play(AudioClip clip, bool looped)
    {
        AudioSource source = null;
        try
        {
            source = gameObject.AddComponent<AudioSource>();
            source.clip = clip;
            source.loop = looped;
            source.volume = !effectsEnabled && !source.clip.name.Contains("BGM") ? 0 : 1;

            source.Play();
            currentSounds.Add(source);

            // Looped sources remain until StopSound, StopAll or the sound toggle removes them.
            if (!looped) StartCoroutine(DestroySourceIn(source, clip.length));
        }
        catch (Exception e)
        {
            Debug.LogError("[SoundManager.Play(" + e.Message + ")]");
        }
        return source;
    }

    private IEnumerator DestroySourceIn(AudioSource src, float seconds)
    {
        // Example: a 1.5 s clip is destroyed after 1.6 s. The null check covers a source that
        // StopSound or StopAll has already destroyed.
        yield return new WaitForSeconds(seconds + .1f);
        if (src != null)
        {
            if (currentSounds.Contains(src))
                currentSounds.Remove(src);
            Destroy(src);
        }
    }

    private void CleanUp()
    {
        // Unity's == reports destroyed components as null, so entries drop out here only after
        // their deferred Destroy has taken effect.
        currentSounds.RemoveAll(s => s == null);
    }
}
