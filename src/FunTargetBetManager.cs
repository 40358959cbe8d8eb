using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Collects the bets on the numbers 0 to 9 and sends them through FunTargetApiManager, which
/// moves them to submittedBetData once the server takes them.
/// </summary>
public class FunTargetBetManager : MonoBehaviour
{
    public static FunTargetBetManager instance;

    [Header("Bets")]
    public List<BetData> betData = new List<BetData>();
    public List<BetData> submittedBetData = new List<BetData>();
    public bool isCanBet = true;
    public int betAmount = 10;

    [Header("Buttons")]
    // Index i is the button for number i.
    public Button[] numberButtons;
    public Button placeBetButton;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        for (int i = 0; i < numberButtons.Length; i++)
        {
            int number = i;
            numberButtons[i].onClick.AddListener(() => OnNumberClicked(number));
        }
        placeBetButton.onClick.AddListener(OnPlaceBetClicked);
    }

    void OnNumberClicked(int number)
    {
        if (!isCanBet) return;
        SoundManager.instance.PlayClick();

        // Each click adds betAmount to that number's entry.
        BetData bet = betData.Find(b => b.bidNumber == number);
        if (bet == null)
        {
            bet = new BetData { bidNumber = number };
            betData.Add(bet);
        }
        bet.amount += betAmount;
    }

    void OnPlaceBetClicked()
    {
        SoundManager.instance.PlayClick();
        FunTargetApiManager.instance.CallPlaceBid(betData);
    }

    public void ManageBetButtons(bool interactable)
    {
        foreach (Button button in numberButtons)
        {
            button.interactable = interactable;
        }
        placeBetButton.interactable = interactable;
    }

    public void ResetAllBetButtons()
    {
        betData.Clear();
        ManageBetButtons(true);
        isCanBet = true;
    }
}
