// The FunTarget screen against the stand-in server: entering, bets, refused bets, Take, the
// second game's routes and Exit.
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game;

/// <summary>
/// Each test logs in, enters a FunTarget game with Play, and checks balances, bet state, toasts and
/// logged requests as the server answers over later frames.
/// </summary>
public class FunTargetJobsTests
{
    /// <summary>
    /// Clicks each number button once and places the bet. The total falling from 1000 to 900 shows
    /// each click adds 10 coins.
    /// </summary>
    static void BetOnAllTen()
    {
        for (int i = 0; i < 10; i++) Click("numberButtons/" + i);
        Click("placeBetButton");
        Assert.True(Until(() => Text("totalCoinsText") == "900"));
    }

    [Fact]
    public void EnteringShowsBalanceTimerAndWinnings()
    {
        LoggedIn();
        Play("LuckySpinButton");
        // The loading page shows at entry with the timer at 01:00. Once it hides, within 2.5
        // seconds, the timer reads 00:59 or 00:58.
        Assert.True(Shows("Manager/loadingPage"));
        Assert.Equal("01:00", Text("timerText"));
        Assert.True(Until(() => Text("scoreText") == "1000.00"));
        Assert.Equal(("1000", "0"), (Text("totalCoinsText"), Text("winningCoinsText")));
        Assert.True(Program.Find("takeButton").GetComponent<Button>().interactable);
        Assert.True(Until(() => !Shows("Manager/loadingPage"), 2.5f));
        Assert.Matches("^00:5[89]$", Text("timerText"));
    }

    [Fact]
    public void PlacedBetsAreSentMappedAndTakeTheirCoins()
    {
        LoggedIn();
        Play("LuckySpinButton");
        Click("numberButtons/3");
        Click("numberButtons/3");
        Click("numberButtons/9");
        var bets = FunTargetBetManager.instance;
        // Two clicks on 3 merge into one bet of 20, kept ahead of the later bet on 9.
        Assert.Equal(new[] { (3, 20), (9, 10) }, bets.betData.Select(b => (b.bidNumber, b.amount)));
        Click("placeBetButton");
        Assert.True(Until(() => Text("totalCoinsText") == "970"));
        // The request sends button 3 as bidNumber 4 and button 9 as 0, though betData keeps the
        // button numbers. The 30 coins leave 1000 at 970.
        Assert.True(Logged("{\"bids\":[{\"bidNumber\":4,\"amount\":20},{\"bidNumber\":0,\"amount\":10}]}"));
        Assert.True(Toast("Bid placed successfully"));
        Assert.False(Program.Find("numberButtons/3").GetComponent<Button>().interactable);
        Assert.False(Program.Find("placeBetButton").GetComponent<Button>().interactable);
        Assert.Equal(new[] { (3, 20), (9, 10) }, bets.submittedBetData.Select(b => (b.bidNumber, b.amount)));
        Assert.Empty(bets.betData);
    }

    [Fact]
    public void RefusedBetsResetOnlyForInsufficientCoins()
    {
        LoggedIn();
        Play("LuckySpinButton");
        var bets = FunTargetBetManager.instance;
        // A 2000-coin bet exceeds the 1000 balance, so the refusal clears betData and re-enables
        // the button. A -5 bet is refused as invalid but keeps its one bet and the balance.
        bets.betAmount = 2000;
        Click("numberButtons/1");
        Click("placeBetButton");
        Assert.True(Until(() => Toast("Insufficient coins! Bet has been reset.")));
        Assert.Empty(bets.betData);
        Assert.True(Program.Find("numberButtons/1").GetComponent<Button>().interactable);

        bets.betAmount = -5;
        Click("numberButtons/2");
        Click("placeBetButton");
        Assert.True(Until(() => Toast("Invalid bid")));
        Assert.Single(bets.betData);
        Assert.Equal("1000", Text("totalCoinsText"));
    }

    [Fact]
    public void TakeClaimsThePendingWinnings()
    {
        LoggedIn();
        Play("LuckySpinButton");
        BetOnAllTen();
        Click("takeButton");
        // Ten bets of 10 leave 900; Take adds the 90 pending winnings, giving 990 and a winnings
        // text of 0.
        Assert.True(Until(() => Text("totalCoinsText") == "990" && Text("winningCoinsText") == "0"));
        Assert.True(Until(() => Program.Find("takeButton").GetComponent<Button>().interactable));
    }

    [Fact]
    public void SecondGameUsesItsOwnRoutesAndWinnings()
    {
        var (_, token) = LoggedIn();
        Play("LuckySpin1Button");
        BetOnAllTen();
        // The second game's winnings sit under lt1/ routes, 90 there against 0 on the first game's
        // route, and Take claims them from there.
        Assert.Contains("\"pendingWinningCoins\":90", Server.Shared.Send(HttpMethod.Get, "lt1/api/users/winning-balance", token));
        Assert.Contains("\"pendingWinningCoins\":0", Server.Shared.Send(HttpMethod.Get, "api/users/winning-balance", token));
        Click("takeButton");
        Assert.True(Until(() => Text("totalCoinsText") == "990"));
        Assert.Contains("\"pendingWinningCoins\":0", Server.Shared.Send(HttpMethod.Get, "lt1/api/users/winning-balance", token));
    }

    [Fact]
    public void ExitAsksThenReturnsToTheDashboardWithTheBalance()
    {
        var (acnumber, _) = LoggedIn();
        Play("LuckySpinButton");
        BetOnAllTen();
        Click("exitButton");
        Assert.Equal("Are you sure you want to exit the game?", Text("QuitPopup(Clone)/messageText"));
        Click("yesButton");
        // The dashboard then shows 900, the balance after the bets, for the same account.
        Assert.True(Until(() => Player.scene == "Dash" && Text("coinsText") == "900"));
        Assert.Equal(acnumber, Text("loggedIDText"));
        Assert.False(Shows("LoginPage"));
    }
}
