// The jobs that need no server: start, offline start, the login and registration checks, page
// switching, password eyes, close, game choice, keys, DropdownSample, loading text, cold start.
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game;

/// <summary>
/// Tests run one at a time, per the assembly attribute in Game.cs, and each resets Player first,
/// directly or through Start.
/// </summary>
public class OfflineJobsTests
{
    [Fact]
    public void StartFillsTheBarThenShowsTheLoginPage()
    {
        Start();
        float bar = 0;
        // Each poll before Dash stores the slider value in bar; once Dash is reached the || stops
        // there, so bar keeps the last Splash value, which must lie between 0.9 and 1.1.
        Assert.True(Until(() => Player.scene == "Dash" || (bar = Program.Find("loadingBar").GetComponent<Slider>().value) < 0));
        Assert.InRange(bar, 0.9f, 1.1f);
        Player.Run(0.1f);
        Assert.True(Shows("LoginPage"));
        Assert.False(Shows("RegistrationPage"));
    }

    [Fact]
    public void OfflineStartWaitsForReconnect()
    {
        // Start is not used, so reachability can be set to NotReachable before Splash loads.
        Player.Reset();
        Application.internetReachability = NetworkReachability.NotReachable;
        Scenes.Register();
        SceneManager.LoadScene("Splash");
        // After 1.5 seconds the game is still on Splash, with the internet popup shown.
        Player.Run(1.5f);
        Assert.Equal("Splash", Player.scene);
        Assert.True(Shows("SplashManager/InternetAlertPopup(Clone)"));

        Click("reconnectButton");
        // Right after the tap, the button is disabled.
        Assert.False(Program.Find("reconnectButton").GetComponent<Button>().interactable);
        // Waits up to one second for the button to move off x 0; half a second later it is enabled
        // again and the popup is still at full scale, to two places.
        Assert.True(Until(() => Program.Find("reconnectButton").transform.localPosition.x != 0, 1));
        Player.Run(0.5f);
        Assert.True(Program.Find("reconnectButton").GetComponent<Button>().interactable);
        Assert.Equal(1f, Program.Find("popupPanel").transform.localScale.x, 2);

        // With the network back, the same tap shrinks the popup to scale 0 within 0.4 seconds and
        // the game goes on to Dash.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Click("reconnectButton");
        Player.Run(0.4f);
        Assert.Equal(0f, Program.Find("popupPanel").transform.localScale.x, 2);
        Assert.True(Until(() => Player.scene == "Dash"));
    }

    [Fact]
    public void LoginChecksShowMessagesAndSendNothing()
    {
        ToDash();
        Login("", "");
        Assert.Equal("Please enter account number", Text("accountErrorText"));
        Assert.Equal("Please enter password", Text("passwordErrorText"));
        // "GK1234567" has 9 characters and "12345" has 5, one short of each limit.
        Login("GK1234567", "12345");
        Assert.Equal("Please enter atleast 10 characters", Text("accountErrorText"));
        Assert.Equal("Please enter atleast 6 characters password", Text("passwordErrorText"));
        Player.Run(0.3f);
        // After 0.3 seconds there is neither a login log line nor a loading page.
        Assert.False(Logged("Login Payload"));
        Assert.False(Shows("LoadingPage"));
    }

    [Fact]
    public void RegistrationChecksShowMessages()
    {
        ToDash();
        Click("registerButton");
        // "98765 4321" is 10 characters but 9 digits, "me@example" has no dot after the @, and the
        // confirmation differs in its last digit.
        Program.Type("mobileInput", "98765 4321");
        Program.Type("emailInput", "me@example");
        Program.Type("RegistrationPage/passwordInput", "12345");
        Program.Type("confirmPasswordInput", "12346");
        // The page prefix picks the registration page's own register button.
        Click("RegistrationPage/registerButton");
        Assert.Equal("Please enter 10-digit mobile number", Text("mobileError"));
        Assert.Equal("Please enter valid email ID", Text("emailError"));
        Assert.Equal("Please enter atleast 6 characters password", Text("passwordError"));
        Assert.Equal("Password must be match", Text("confirmPasswordError"));
        Assert.False(Logged("Registration"));
    }

    [Fact]
    public void RegisterAndBackSwitchPagesWithClearedFields()
    {
        ToDash();
        // The account number typed before switching must be gone after Back, and the mobile number
        // gone when registration reopens.
        Program.Type("accountInput", "GK00000001");
        Click("registerButton");
        Assert.False(Shows("LoginPage"));
        Program.Type("mobileInput", "9876543210");
        Click("backButton");
        Assert.False(Shows("RegistrationPage"));
        Assert.Equal("", Text("accountInput"));
        Click("registerButton");
        Assert.Equal("", Text("mobileInput"));
    }

    [Fact]
    public void PasswordEyesSwitchMaskingAndSprite()
    {
        ToDash();
        foreach (var (page, field, eye) in new[] { ("LoginPage", "passwordInput", "passwordEye"),
            ("RegistrationPage", "passwordInput", "passwordEye"), ("RegistrationPage", "confirmPasswordInput", "confirmPasswordEye") })
        {
            // Registration opens on the first of its two rows and is still open on the second.
            if (page == "RegistrationPage" && !Shows(page)) Click("registerButton");
            Program.Type(page + "/" + field, "secret");
            // Six typed characters show as six asterisks while masked.
            Assert.Equal("******", Text(page + "/" + field));
            Click(page + "/" + eye + "Button");
            Assert.Equal("secret", Text(page + "/" + field));
            Assert.Equal("eyeOpenSprite", Program.Find(page + "/" + eye + "Image").GetComponent<Image>().sprite.name);
            // A second tap restores the mask and the closed-eye sprite.
            Click(page + "/" + eye + "Button");
            Assert.Equal("******", Text(page + "/" + field));
            Assert.Equal("eyeCloseSprite", Program.Find(page + "/" + eye + "Image").GetComponent<Image>().sprite.name);
        }
    }

    [Fact]
    public void CloseAsksThenNoClosesThePopupAndYesQuits()
    {
        ToDash();
        Click("closeButton");
        // 0.8 seconds lets the popup come up before its text and buttons are read.
        Player.Run(0.8f);
        Assert.Equal("Are you sure you want to close the app?", Text("QuitPopup(Clone)/messageText"));
        Click("noButton");
        Assert.True(Until(() => !Shows("QuitPopup(Clone)"), 2));
        // No must not set the quitting flag.
        Assert.False(Player.quitting);
        Click("closeButton");
        Player.Run(0.8f);
        Click("yesButton");
        Assert.True(Until(() => Player.quitting, 2));
    }

    [Fact]
    public void GameChoiceShowsOneCheckmarkAndPlaySetsThePrefixes()
    {
        ToDash();
        Click("funRollerButton");
        // Only the last choice keeps a checkmark.
        Click("LuckySpinButton");
        Assert.True(Shows("luckySpinCheckmark"));
        Assert.False(Shows("funRollerCheckmark"));
        Click("LuckySpin1Button");
        Assert.True(Shows("luckySpin1Checkmark"));
        Assert.False(Shows("luckySpinCheckmark"));
        Click("playButton");
        Assert.True(Until(() => Player.scene == "FunTarget"));
        // LuckySpin1 gives the prefixes "lt1-" and "lt1/".
        Assert.Equal(("lt1-", "lt1/"), (GS.instance.eventStartPoint, GS.instance.URLEndPoint));

        // After a reload and Play with no choice made, both prefixes are empty.
        SceneManager.LoadScene("Dash");
        Assert.True(Until(() => Player.scene == "Dash"));
        Player.Frame();
        Click("playButton");
        Assert.True(Until(() => Player.scene == "FunTarget"));
        Assert.Equal(("", ""), (GS.instance.eventStartPoint, GS.instance.URLEndPoint));
    }

    [Fact]
    public void F11SwitchesScreenModeAndDoubleEscapeMovesTaskToBack()
    {
        ToDash();
        // From the start, the first F11 gives a 1280 by 720 window, and the second gives 1920 by
        // 1080 full screen.
        Player.Press(KeyCode.F11);
        Player.Run(0.1f);
        Assert.Equal((1280, 720, FullScreenMode.Windowed), (Screen.width, Screen.height, Screen.fullScreenMode));
        Player.Press(KeyCode.F11);
        Player.Run(0.1f);
        Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));

        // A second Escape 0.5 seconds after the first does not log moveTaskToBack; a third 0.1
        // seconds after the second does.
        Player.Press(KeyCode.Escape);
        Player.Run(0.5f);
        Player.Press(KeyCode.Escape);
        Player.Run(0.1f);
        Assert.False(Logged("moveTaskToBack"));
        Player.Press(KeyCode.Escape);
        Player.Run(0.1f);
        Assert.True(Logged("moveTaskToBack"));
    }

    [Fact]
    public void DropdownSampleShowsValuesOrAsksForASelection()
    {
        // The sample scene is loaded on its own, without Start or a server URL.
        Player.Reset();
        Scenes.Register();
        SceneManager.LoadScene("DropdownSample");
        Player.Frame();
        Click("Button");
        // With no selection made, the button shows the error text.
        Assert.Equal("Error: Please make a selection", Text("DropdownSample/text"));
        // Values set in code must reach the text as "1 - 2".
        Program.Find("dropdownWithoutPlaceholder").GetComponent<TMP_Dropdown>().value = 1;
        Program.Find("dropdownWithPlaceholder").GetComponent<TMP_Dropdown>().value = 2;
        Click("Button");
        Assert.Equal("Selected values:\n1 - 2", Text("DropdownSample/text"));
    }

    [Fact]
    public void LoadingTextCyclesItsDots()
    {
        ToDash();
        // The loading page is made visible directly through DashManager.
        DashManager.instance.loaddingPage.SetActive(true);
        var seen = new System.Collections.Generic.List<string>();
        // The lambda always returns false, so Until runs the full 1.5 seconds; each text that
        // differs from the last one seen is recorded.
        Until(() => { string t = Text("loadingText"); if (seen.LastOrDefault() != t) seen.Add(t); return false; }, 1.5f);
        // The first four texts must cycle one, two, three dots and back to one.
        Assert.Equal(new[] { "Loading.", "Loading..", "Loading...", "Loading." }, seen.Take(4));
    }

    [Fact]
    public void ColdStartDeletesASavedLoginAndStartsSignedOut()
    {
        string saved = Path.Combine(Application.persistentDataPath, "login.json");
        // A saved login written before start must be deleted, leave savedLoginJson empty and give
        // the login page.
        File.WriteAllText(saved, "{\"email\":\"a@b.c\",\"token\":\"old\"}");
        ToDash();
        Assert.False(File.Exists(saved));
        Assert.Equal("", GS.instance.savedLoginJson);
        Assert.True(Shows("LoginPage"));
    }
}
