/*
 * Runs an animated "no internet" popup. Start hides the parts, hooks up the retry button and plays
 * the show animation. On a tap with a network present, the popup hides and fires
 * OnReconnectSuccess; without one, the button shakes and stays disabled until the shake ends. The
 * show and hide tweens are targeted at this component, so each call cancels the other's tweens.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class InternetAlertManager : MonoBehaviour
{
    /// <summary>
    /// Assigned by whoever creates the popup; the call is null-checked, so when nothing is assigned
    /// a successful retry only hides the popup.
    /// </summary>
    public Action OnReconnectSuccess;

    [Header("UI References")]
    public CanvasGroup backgroundDimmer;
    public RectTransform popupPanel;
    public RectTransform reconnectButtonTransform;
    public Button reconnectButton;
  

    [Header("Animation Settings")]
    public float fadeDuration = 0.35f;
    public float popupBounce = 1.2f;
    public float popupBounceDuration = 0.35f;

    public float buttonAppearDelay = 0.15f;
    public float buttonAppearDuration = 0.25f;
    public float punchScale = 0.25f;

    void Start()
    {
        // Ensure initial states
        backgroundDimmer.alpha = 0f;
        // Starting at zero scale keeps the first frame from drawing the popup full-size before
        // ShowPopup animates it.
        popupPanel.localScale = Vector3.zero;
        reconnectButtonTransform.localScale = Vector3.zero;

        // Add listener for retry
        reconnectButton.onClick.AddListener(() =>
        {
            // The punch plays on every tap. It is not targeted at this component, so HidePopup
            // stops it separately through the button transform.
            reconnectButtonTransform.DOPunchScale(new Vector3(punchScale, punchScale, 0f), .25f, 8, 0.8f);

            if (IsInternetAvailable())
            {
                HidePopup();
                OnReconnectSuccess?.Invoke();
            }
            else
            {
                // Disabling the button while the shake runs keeps taps from stacking shakes;
                // OnComplete turns it back on.
                reconnectButton.interactable = false;
                reconnectButtonTransform.localScale = Vector3.one;
                reconnectButtonTransform
                    .DOShakePosition(0.3f, 10f, 20, 90f, false, true)
                    .OnComplete(() =>
                    {
                        reconnectButton.interactable = true;
                    });
            }
        });

        ShowPopup();
    }

    public bool IsInternetAvailable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }
    public void ShowPopup()
    {
        // Kill with complete=false stops tweens where they are, so a hide that is still running
        // freezes mid-way before the show starts.
        DOTween.Kill(this, false);

        backgroundDimmer.DOFade(1f, fadeDuration).SetTarget(this);

        popupPanel.localScale = Vector3.zero;
        reconnectButtonTransform.localScale = Vector3.zero;

        Sequence showSequence = DOTween.Sequence().SetTarget(this);

        // With the defaults the panel overshoots to 1.2 in 0.35 s, settles to 1 in 0.15 s, waits
        // 0.15 s, then the button grows in 0.25 s, for 0.9 s in all. The dimmer fades in over 0.35
        // s alongside, outside the sequence.
        showSequence
            .Append(
                popupPanel
                    .DOScale(popupBounce, popupBounceDuration)
                    .SetEase(Ease.OutBack)
            )
            .Append(
                popupPanel
                    .DOScale(1f, 0.15f)
                    .SetEase(Ease.OutQuart)
            )
            .AppendInterval(buttonAppearDelay)
            .Append(
                reconnectButtonTransform
                    .DOScale(1f, buttonAppearDuration)
                    .SetEase(Ease.OutBack)
            );
    }

    public void HidePopup()
    {
        // The hide tweens are targeted at this object too, so a later ShowPopup cancels them.
        DOTween.Kill(this, false);

        backgroundDimmer.DOFade(0f, fadeDuration).SetTarget(this);

        // Hiding only animates: the panel shrinks in 0.22 s, the button in 0.18 s and the dimmer
        // fades in 0.35 s, and the object stays in the scene.
        popupPanel.DOScale(0f, 0.22f).SetEase(Ease.InBack).SetTarget(this);
        // The tap's punch is stopped so it cannot scale the button back up after this shrink.
        reconnectButtonTransform.DOKill(false);
        reconnectButtonTransform.DOScale(0f, 0.18f).SetEase(Ease.InBack).SetTarget(this);
    }
}
