/*
 * Decides at startup whether to show an update prompt or move on to the GPSPPreloader scene. Start
 * picks localized texts, then either shows an offline message at once or requests remote settings
 * and starts a three-second fallback timer. Whichever finishes first wins. OnRemoteSettingsUpdated
 * unsubscribes, clears the shared isProcessing flag and stops the timer. If the flag is still set
 * when the timer ends, the timer unsubscribes and loads the preloader. Remote values are copied
 * into PlayerPrefs, and the guide animation plus OnAnimation reveal the message and the store
 * button.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using UnityEngine.SceneManagement;

namespace PelnoLor {
  public class RemoteSettingsController : MonoBehaviour
    {
      // PRIVATE PROPERTIES
      // --------------------------------------
      static bool log = true;
      /// <summary>
      /// Static, so it is shared by every instance. Start sets it before the request and only
      /// OnRemoteSettingsUpdated clears it, which tells ConnectionFallback whether a reply already
      /// arrived.
      /// </summary>
      static bool isProcessing = true;
      Animator animator;
      static string info;
      static string error;

      // PRIVATE METHODS
      // --------------------------------------
      void Start()
      {
        if (animator == null)
          animator = this.GetComponentInAnchestorsByName<Animator>("img_Guide");

        // The English error text is set before the switch so that only German replaces it;
        // Spanish, Polish and all other languages keep it.
        error = "Can't connect to server. Please try again later";
        switch (Application.systemLanguage)
        {
          case SystemLanguage.German:
            info = "Es ist eine neue Version verfügbar. Bitte update dein Spiel!";
            error = "Keine Verbindung zum Server möglich. Bitte versuche es später wieder.";
            break;
          case SystemLanguage.Spanish:
            info = "Hay una nueva versión disponible. ¡Por favor actualiza vuestro juego!";
            break;
          case SystemLanguage.Polish:
            info = "Dostępna jest nowa wersja. Proszę zaktualizuj grę!";
            break;
          default:
            info = "There is a new version available. Please update your game!";
            break;
        }

        // When offline, no request is made and no scene is loaded: the error text stays on screen
        // with the store button hidden.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
          if (log)
            Debug.Log("[RemoteSettingsController : NetworkReachability.NotReachable]");

          this.GetComponentInAnchestorsByName<Text>("txt_Tutorial").text = error;
          this.GetComponentInAnchestorsByName<Button>("btn_Store").gameObject.SetActive(false);
          animator.Play("GuideSlidingIn");
          StartCoroutine(OnAnimation());
        }
        else
        {
          if (log)
            Debug.Log("[RemoteSettingsController : Start processing]");

          this.GetComponentInAnchestorsByName<Text>("txt_Tutorial").text = info;
          this.GetComponentInAnchestorsByName<Button>("btn_Store").onClick.AddListener(delegate { OnClickedStore(); });
          isProcessing = true;
          RemoteSettings.ForceUpdate();
          RemoteSettings.Updated += OnRemoteSettingsUpdated;
          // Stored as false up front so that this value stays false if the fallback timer wins; a
          // reply overwrites it.
          PlayerPrefs.SetString("GraylogData", "false");
          PlayerPrefs.Save();
          StartCoroutine(ConnectionFallback());
        }
      }

      public IEnumerator ConnectionFallback()
      {
        // A real-time wait, so a time scale of zero doesn't delay the fallback.
        yield return new WaitForSecondsRealtime(3.0f);

        if (log)
          Debug.Log("[RemoteSettingsController : End of fallbacktimer]");

        if (isProcessing)
        {
          RemoteSettings.Updated -= OnRemoteSettingsUpdated;
          SceneManager.LoadScene("GPSPPreloader");
        }
      }

      void OnRemoteSettingsUpdated()
      {
        if (log)
          Debug.Log("[RemoteSettingsController : OnRemoteSettingsUpdated]");

        RemoteSettings.Updated -= OnRemoteSettingsUpdated;
        isProcessing = false;
        // Stops ConnectionFallback so it can't load the scene a second time after this reply.
        StopAllCoroutines();

        bool manuallyActive = false;
        manuallyActive = RemoteSettings.GetBool("CouponsActive_Android");
        // bool.ToString writes "True" or "False" into each of these entries.
        PlayerPrefs.SetString("CouponsActive", manuallyActive.ToString());
        PlayerPrefs.SetString("UseGenerateFromLevels", RemoteSettings.GetBool("UseGenerateFromLevels").ToString());
        PlayerPrefs.SetString("GraylogData", RemoteSettings.GetBool("GraylogData").ToString());
        PlayerPrefs.Save();

        string[] current = Application.version.Split('.');
        string[] remote = RemoteSettings.GetString("VersionCodeAndroidOverLollipop").Split('.');

        // Both versions must have exactly three dot-separated parts, and only the middle part is
        // then compared. With app 1.4.2 and remote 1.5.0, 4 < 5 shows the update prompt; with
        // 1.5.0 against 1.5.3 the middle parts match, so a warning is logged and the preloader
        // loads.
        if (remote.Length != 3)
        {
          Debug.LogWarning("[RemoteSettingsController : unable to read Remote Values]");
          SceneManager.LoadScene("GPSPPreloader");
        }
        else if (current.Length != 3)
        {
          Debug.LogWarning("[RemoteSettingsController : unable to read Application Values]");
          SceneManager.LoadScene("GPSPPreloader");
        }
        else if (int.Parse(current[1]) < int.Parse(remote[1]))
        {
          animator.Play("GuideSlidingIn");
          StartCoroutine(OnAnimation());
        }
        else
        {
          Debug.LogWarning("[RemoteSettingsController : unknown error]");
          SceneManager.LoadScene("GPSPPreloader");
        }
      }

      IEnumerator OnAnimation()
      {
        // Scaled waits of half a second each: the speech bubble opens after the guide starts
        // sliding in, and the store button is set to full alpha half a second later.
        yield return new WaitForSeconds(0.5f);
        this.GetComponentInAnchestorsByName<Animator>("panel_SpeechBubble").Play("Open");
        yield return new WaitForSeconds(0.5f);
        this.GetComponentInAnchestorsByName<CanvasGroup>("btn_Store").alpha = 1.0f;
      }
      
      void OnClickedStore()
      {
        string url = string.Empty;
        url = "https://play.google.com/store/apps/details?id=com.alvario.kapihospital";

        Application.OpenURL(url);
      }
    }
}
