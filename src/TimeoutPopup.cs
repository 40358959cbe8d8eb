/*
 * An animated popup with a single retry button. Start hides everything, wires the button and plays
 * a bounce-in sequence. A tap invokes the caller's onRetry callback and then shrinks and destroys
 * the popup. Callers set the text through SetMessage.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class TimeoutPopup : MonoBehaviour
{
    [Header("UI")]
    public CanvasGroup backgroundDimmer;
    public RectTransform panel;
    public RectTransform retryButtonTransform;
    public Button retryButton;
    public Text messageText;

    [Header("Animation Settings")]
    public float fadeDuration = 0.35f;
    public float popupBounce = 1.2f;
    public float popupBounceDuration = 0.35f;
    public float buttonAppearDelay = 0.15f;
    public float buttonAppearDuration = 0.25f;
    public float punchScale = 0.25f;

    /// <summary>
    /// Assigned by whoever spawns the popup; when it is null, a retry tap only closes the popup.
    /// </summary>
    public Action onRetry;

    void Start()
    {
        backgroundDimmer.alpha = 0;
        panel.localScale = Vector3.zero;
        retryButtonTransform.localScale = Vector3.zero;

        retryButton.onClick.AddListener(() =>
        {
            // Disabled at the first tap so a second one before the popup is gone cannot retry
            // again.
            retryButton.interactable = false;
            retryButtonTransform.DOPunchScale(
                new Vector3(punchScale, punchScale, 0), 0.25f, 8, 0.8f
            );
            // onRetry runs before HidePopup, while the popup still exists; the object is destroyed
            // 0.25 s later.
            onRetry?.Invoke();
            HidePopup();
        });

        ShowPopup();
    }


    public void SetMessage(string msg)
    {
        messageText.text = msg;
    }

    void ShowPopup()
    {
        DOTween.Kill(this);
        backgroundDimmer.DOFade(1f, fadeDuration);

        Sequence seq = DOTween.Sequence().SetTarget(this);

        seq.Append(
            panel.DOScale(popupBounce, popupBounceDuration)
                 .SetEase(Ease.OutBack)
        ).Append(
            panel.DOScale(1f, 0.15f).SetEase(Ease.OutQuart)
        );

        seq.AppendInterval(buttonAppearDelay);

        // With default settings the button starts scaling at 0.65 s: a 0.35 s bounce plus a 0.15 s
        // settle, then the 0.15 s delay.
        seq.Append(
            retryButtonTransform.DOScale(1, buttonAppearDuration)
                                .SetEase(Ease.OutBack)
        );
    }


    void HidePopup()
    {
        DOTween.Kill(this);
        backgroundDimmer.DOFade(0f, fadeDuration);

        panel.DOScale(0, 0.22f).SetEase(Ease.InBack);
        // The retry punch is stopped so it cannot scale the button back up after this shrink.
        retryButtonTransform.DOKill(false);
        retryButtonTransform.DOScale(0, 0.18f).SetEase(Ease.InBack);
        // The delay outlasts the 0.22 s panel shrink and the 0.18 s button shrink.
        Destroy(gameObject, 0.25f);
    }
}
