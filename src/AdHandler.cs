/*
 * Returns at once for players who bought ad removal; otherwise it resets the saved "AdCounter"
 * value to zero and saves it under the tag "AdHandler.Display".
 */
using PelnoLor;
using UnityEngine;

public static class AdHandler
{
    public static bool AdsEnabled { get; set; }

    public static void Display()
    {
        if (GameController.Instance.Player.PurchasedNoAds)
            return;
        
        SaveHandler.Module.Set("AdCounter", 0);
        SaveHandler.Module.Save("AdHandler.Display");
    }
}
