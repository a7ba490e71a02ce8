/*
 * Wraps the Tune SDK. Initialize configures it once, replays stored events, and reports either
 * Install or Open. Track sends events when a connection is available and otherwise stores them in
 * TuneManager, where CheckSavedEvents sends them later. Install detection combines a PlayerPrefs
 * key holding the player Id with an "Opened" launch counter in SaveHandler.Module. That counter
 * goes up each time Initialize runs past its guard.
 */
using UnityEngine;
using PelnoLor;
using PelnoLor.Core;
using TuneSDK;

public class TuneHandler
{
    private static TuneHandler unique;
    private static bool isInitialized = false;

    public static string TUNE_ADVERTISER_ID = "YOUR_TUNE_ADVERTISER_ID";
    public static string TUNE_CONVERSION_KEY = "YOUR_TUNE_CONVERSION_KEY";
    public static string TUNE_PACKAGE_NAME = "com.alvario.kapihospital";

    private TuneHandler() { }

    public static TuneHandler Instance
    {
        get
        {
            if (unique == null)
            {
                unique = new TuneHandler();
            }

            return unique;
        }
    }

    public void Initialize()
    {
        if (isInitialized)
            return;

        Debug.Log("#TUNE initialize called: " + TUNE_ADVERTISER_ID);
        Tune.Init(TUNE_ADVERTISER_ID, TUNE_CONVERSION_KEY);
        Tune.SetUserId(GameController.Instance.Player.Id.ToString());
        Debug.Log("#TUNE SetUserId(" + GameController.Instance.Player.Id.ToString() + ");");
        Tune.SetPackageName(TUNE_PACKAGE_NAME);
        Tune.AutomateIapEventMeasurement(true);
        Tune.MeasureSession();

        // Check for unsubmitted events
        if (GameUtility.CheckForInternetConnection())
        {
            // Stored events are replayed before this launch's Install or Open is tracked.
            CheckSavedEvents();
        }

        bool sentInstall = false;

        string userId = string.Empty;
        // Example: on first launch there is no SentInstall key, so Install is sent, the player Id
        // is stored, and Opened goes from 0 to 1. On the next launch the key is present and Opened
        // is 1, so Open is sent and Opened becomes 2.
        if (PlayerPrefs.HasKey("SentInstall"))
            userId = PlayerPrefs.GetString("SentInstall", string.Empty);

        // There is no Install saved or user has changed device
        if (userId == string.Empty)
        {
            Debug.Log("#TUNE pre sent Install");
            Tune.SetExistingUser(false);

            Track(Events.Install, 1);
            sentInstall = true;

            PlayerPrefs.SetString("SentInstall", GameController.Instance.Player.Id.ToString());
            PlayerPrefs.Save();
        }

        if(!sentInstall)
        { 
            // If the key is present but Opened is still 0, Install is sent again, marked as a new
            // user.
            if (SaveHandler.Module.Get("Opened", 0) == 0)
            {
                Tune.SetExistingUser(false);
                Track(Events.Install, 1);
            }
            else
            {
                Tune.SetExistingUser(true);
                Track(Events.Open, SaveHandler.Module.Get("Opened", 0));
            }
        }

        SaveHandler.Module.Set("Opened", SaveHandler.Module.Get("Opened", 0) + 1);

        isInitialized = true;
    }

    public void OnApplicationPause(bool pauseStatus)
    {
        // Resuming (pauseStatus false) measures a new session; pausing does nothing.
        if (pauseStatus == false)
        {
            Tune.MeasureSession();
        }
    }

    public void Track(TuneHandler.Events e, string value)
    {

        // Only the lowercased enum name is used, so Level_Achieved becomes "level_achieved".
        TuneEvent te = new TuneEvent(e.ToString().ToLower());
        Track(te);
    }

    public void TrackPurchase(string value, decimal price, string currencyCode)
    {
        TuneEvent te = new TuneEvent(Events.Purchase.ToString().ToLower());
        // Revenue passes through the decimal's string form, and both conversions use the current
        // culture.
        te.revenue = double.Parse(price.ToString());
        te.currencyCode = currencyCode;
        Track(te);
    }

    public void Track(TuneHandler.Events e, float value)
    {
        TuneEvent te = new TuneEvent(e.ToString().ToLower());
        Track(te);
    }

    public void Track(TuneHandler.Events e, int value)
    {
        TuneEvent te = new TuneEvent(e.ToString().ToLower());
        Track(te);
    }

    public void Track(TuneEvent te)
    {
        // Level events always carry the player's current level, replacing any level already set.
        if (te.name.ToLower() == TuneHandler.Events.Level_Achieved.ToString().ToLower())
        {
            te.level = (int)GameController.Instance.Player.Level;
        }

        if (GameUtility.CheckForInternetConnection())
        {
            Tune.MeasureEvent(te);
            
            if (te.name.ToLower() == TuneHandler.Events.Level_Achieved.ToString().ToLower())
                Debug.Log("#TUNE MeasureEvent(" + te.name + ", " + te.level + ")");
            else if (te.name.ToLower() == TuneHandler.Events.Purchase.ToString().ToLower())
                Debug.Log("#TUNE MeasurePurchaseEvent(" + te.name + ", " + te.revenue + ", " + te.currencyCode + ")");
            else
                Debug.Log("#TUNE MeasureEvent(" + te.name + ")");
        }
        else
        {
            // An offline event is stored with level 0 when it has no level, and Add triggers
            // TuneManager's save.
            TuneManager.Instance.Add(new TuneEventData(te.name, te.level.GetValueOrDefault()));

            if (te.name.ToLower() == TuneHandler.Events.Level_Achieved.ToString().ToLower())
                Debug.Log("#TUNE SaveEvent(" + te.name + ", " + te.level + ")");
            else
                Debug.Log("#TUNE SaveEvent(" + te.name + ")");

        }
    }

    public void CheckSavedEvents()
    {
        // Connectivity is checked once. Then every stored event is sent and the list is cleared.
        if (!GameUtility.CheckForInternetConnection())
            return;

        foreach (TuneEventData te in TuneManager.Instance.All)
        {
            TuneEvent newTe = new TuneEvent(te.Name.ToLower());
            // Only level events get their saved level back; other events go out with just the
            // name.
            if(newTe.name.ToLower() == TuneHandler.Events.Level_Achieved.ToString().ToLower())
            {
                newTe.level = te.Level;
            }

            if (newTe.name.ToLower() == TuneHandler.Events.Level_Achieved.ToString().ToLower())
                Debug.Log("#TUNE MeasureEvent(" + newTe.name + ", " + newTe.level + ") from saved Content");
            else
                Debug.Log("#TUNE MeasureEvent(" + newTe.name + ")");

            Tune.MeasureEvent(newTe);
        }

        TuneManager.Instance.RemoveAll();
    }

    public enum Events { Install, Open, Purchase, Tutorial_Complete, Level_Achieved }
}
