/*
 * Drives the coupon entry UI. SetWindow wires the close and send buttons and resets the texts, and
 * CheckCode enables sending only when the input matches the code pattern. The button handlers
 * forward to the CouponModule that ModuleManager has registered.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Alvario.Modules.Coupons;
using Alvario.Modules.Core;

public class CouponWindow : MonoBehaviour {

    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button sendButton;
    [SerializeField]
    private Text sendButtonText;

    public InputField InputField;
    public Text MessageText;

    /// <summary>
    /// Three groups of four ASCII letters or digits joined by hyphens, for example AB12-CD34-EF56;
    /// any other input disables sending.
    /// </summary>
    string controlPattern = "^[a-zA-Z0-9]{4}\\-[a-zA-Z0-9]{4}\\-[a-zA-Z0-9]{4}$";

    public void SetWindow()
    {
        // Listeners are removed first so that calling SetWindow again does not add duplicate
        // handlers.
        closeButton.onClick.RemoveAllListeners();
        closeButton.onClick.AddListener(CloseThisWindow);

        sendButton.onClick.RemoveAllListeners();
        sendButton.onClick.AddListener(StartCouponChecking);

        sendButton.interactable = false;
        sendButtonText.text = "Redeem";
        MessageText.text = "Please enter your couponcode below";

        GetComponent<CanvasScaler>().referenceResolution = new Vector2(1024.0f, 768.0f);
    }

    public void CheckCode()
    {
        if(Regex.IsMatch(InputField.text, controlPattern))
        {
            sendButton.interactable = true;
        }
        else
        {
            sendButton.interactable = false;
        }
    }

    private void StartCouponChecking()
    {
        Debug.Log("[CouponWindow: StartCouponChecking]");
        ModuleManager.GetModule<CouponModule>().StartCouponChecking();
    }

    private void CloseThisWindow()
    {
        // Destroy takes effect at the end of the frame, so the close event below still runs.
        Destroy(this.gameObject);
        ModuleManager.GetModule<CouponModule>().OnCloseCouponWindow?.Invoke();
    }

    public void SetSendButtonAsErrorSendButton()
    {
        sendButtonText.text = "yes";
        sendButton.onClick.RemoveAllListeners();
        // The module's Redeemer is read once here, so a later change to that field does not affect
        // this listener.
        sendButton.onClick.AddListener(ModuleManager.GetModule<CouponModule>().Redeemer.OpenTicket);
    }
}
