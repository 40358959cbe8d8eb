using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// FunTarget wallet panel: the total coins, the pending winnings and the Take button that claims
/// them. FunTargetApiManager writes into it through instance.
/// </summary>
public class FunTargetUIManager : MonoBehaviour
{
    public static FunTargetUIManager instance;

    [Header("Coins")]
    public TMP_Text totalCoinsText;
    public TMP_Text winningCoinsText;

    [Header("Buttons")]
    public Button takeButton;

    [Header("Loading Page")]
    public GameObject loadingPage;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        takeButton.onClick.AddListener(OnTakeClicked);

        // The balance and the winnings still to be claimed are loaded on entering the game.
        FunTargetApiManager.instance.CallGetProfile();
        FunTargetApiManager.instance.CallWinningBalanceAPI();
    }

    void OnTakeClicked()
    {
        SoundManager.instance.PlayTake();
        FunTargetApiManager.instance.CallClaimWinnings();
    }

    public void ShowLoading(bool show)
    {
        loadingPage.SetActive(show);
    }

    public void UpdateTotalCoins(int coins)
    {
        totalCoinsText.text = coins.ToString();
    }

    public void UpdateWinningCoins(int coins)
    {
        winningCoinsText.text = coins.ToString();
    }
}
