/*
 * An animated confirmation popup whose yes action depends on which of four flags is set: load the
 * Dash scene, quit the application after a button punch, log out, or delete the account through
 * DashManager. Start zeroes the dimmer alpha and all scales, wires both buttons, plays the show
 * sequence and picks the message text. The message uses the same flag order as the yes handler, so
 * only the first true flag counts. Hiding shrinks everything and destroys the popup object shortly
 * after.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


public class QuitPopup : MonoBehaviour
{
    [Header("UI References")]
    public CanvasGroup backgroundDimmer;
    public RectTransform popupPanel;
    public RectTransform yesButtonTransform;
    public Button yesButton;
    public RectTransform noButtonTransform;
    public Button noButton;
    public Text messageText;

    [Header("Animation Settings")]
    public float fadeDuration = 0.35f;
    public float popupBounce = 1.2f;
    public float popupBounceDuration = 0.35f;
    public float buttonAppearDelay = 0.15f;
    public float buttonAppearDuration = 0.25f;
    public float punchScale = 0.25f;

    /// <summary>
    /// Flags are tested in the order exit, close, logout, delete; if none is set, yes does nothing
    /// and the message text is left unchanged.
    /// </summary>
    public bool isExit;
    public bool isClose;
    public bool isLogout;
    public bool isDelateAccount;

    void Start()
    {
        // Initial states
        backgroundDimmer.alpha = 0f;
        popupPanel.localScale = Vector3.zero;
        yesButtonTransform.localScale = Vector3.zero;
        noButtonTransform.localScale = Vector3.zero;

        // Button click events

        yesButton.onClick.AddListener(() =>
        {
            if (isExit)
            {
                SceneManager.LoadScene("Dash");
            }
            else if (isClose)
            {
                // Disabled first so further taps cannot start another punch before the application
                // quits.
                yesButton.interactable = false;

                // DOKill(true) completes tweens on this transform, and the scale is reset to 1 so
                // the punch oscillates around full size.
                yesButtonTransform.DOKill(true);
                yesButtonTransform.localScale = Vector3.one;

                // Punch of 0.25 in x and y for 0.25 s with 8 vibrations and elasticity 0.8;
                // quitting waits for it to finish.
                yesButtonTransform.DOPunchScale(
                    new Vector3(punchScale, punchScale, 0), 0.25f, 8, 0.8f
                ).OnComplete(() =>
                {
                    Application.Quit();
                });
            }
            else if (isLogout)
            {
                // If DashManager.instance is null, the tap does nothing and the popup stays open.
                if (DashManager.instance != null)
                {
                    DashManager.instance.LogOut();
                    HidePopup();
                }
            }
            else if (isDelateAccount)
            {
                Debug.Log("Delete Account confirmed.");
                if (DashManager.instance != null)
                {
                    Debug.Log("Calling DelateAccount from DashManager.");
                    DashManager.instance.DelateAccount();
                    HidePopup();
                }
            }
        });

        noButton.onClick.AddListener(OnNoClicked);

        ShowPopup();

        if (isExit)
        {
            messageText.text = "Are you sure you want to exit the game?";
        }
        else if (isClose)
        {
            messageText.text = "Are you sure you want to close the app?";
        }
        else if (isLogout)
        {
            messageText.text = "Are you sure you want to logout?";
        }
        else if(isDelateAccount)
        {
            messageText.text = "Are you sure you want to delete this account?";
        }
    }

    void OnNoClicked()
    {
        // Disabled so repeated taps cannot queue more punches and hides while the first one plays.
        noButton.interactable = false;

        noButtonTransform.DOKill(true);
        noButtonTransform.localScale = Vector3.one;

        noButtonTransform.DOPunchScale(
            new Vector3(punchScale, punchScale, 0), 0.25f, 8, 0.8f
        ).OnComplete(() =>
        {
            HidePopup();
        });
    }


    // ----------------------------- SHOW POPUP -----------------------------
    public void ShowPopup()
    {
        // Stops a previous show sequence, which is the only tween in this class given this
        // component as its target.
        DOTween.Kill(this);

        // Background Fade
        backgroundDimmer.DOFade(1f, fadeDuration);

        // Reset states
        popupPanel.localScale = Vector3.zero;
        yesButtonTransform.localScale = Vector3.zero;
        noButtonTransform.localScale = Vector3.zero;

        // With defaults, the panel bounces to 1.2 over 0.35 s and settles to 1 by 0.5 s. The
        // buttons are appended after the interval, so they scale in from 0.65 s to 0.9 s.
        Sequence seq = DOTween.Sequence().SetTarget(this);

        // Popup bounce open
        seq.Append(
            popupPanel.DOScale(popupBounce, popupBounceDuration)
                .SetEase(Ease.OutBack)
        )
        .Append(
            popupPanel.DOScale(1f, 0.15f)
                .SetEase(Ease.OutQuart)
        );

        // Small delay before buttons pop
        seq.AppendInterval(buttonAppearDelay);

        // Buttons scale-in together
        seq.Append(
            yesButtonTransform.DOScale(1f, buttonAppearDuration)
                .SetEase(Ease.OutBack)
        );

        // Join starts the no button's scale-in at the same moment as the yes button's.
        seq.Join(
            noButtonTransform.DOScale(1f, buttonAppearDuration)
                .SetEase(Ease.OutBack)
        );
    }


    // ----------------------------- HIDE POPUP -----------------------------
    public void HidePopup()
    {
        // Stops a show sequence that is still running, so it cannot scale the panel or buttons
        // back up during the shrink.
        DOTween.Kill(this);

        // Background Fade
        backgroundDimmer.DOFade(0f, fadeDuration);

        // Close animations
        popupPanel.DOScale(0f, 0.22f).SetEase(Ease.InBack);
        yesButtonTransform.DOScale(0f, 0.18f).SetEase(Ease.InBack);
        noButtonTransform.DOScale(0f, 0.18f).SetEase(Ease.InBack);

        // Destroy is delayed 0.25 s so the 0.22 s panel shrink and the 0.18 s button shrinks can
        // finish first.
        Destroy(gameObject, 0.25f);
    }
}
