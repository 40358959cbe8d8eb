// The dashboard's jobs against the stand-in server: registration, login, logout, account
// deletion, token expiry, an unreachable profile, force logout and no network at login.
using System.IO;
using System.Net.Http;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game;

/// <summary>
/// Each test drives the Dash scene through Game's helpers against a running server. It waits with
/// Until for replies that arrive over later frames, then checks screen texts, the log, GS.instance
/// and the server's own answers.
/// </summary>
public class DashServerJobsTests
{
    /// <summary>
    /// Sends the registration form with a fixed mobile number and the password secret1. The
    /// RegistrationPage/ paths pick that page's field and button, whose names also occur
    /// unqualified.
    /// </summary>
    static void Register(string email)
    {
        Click("registerButton");
        Program.Type("mobileInput", "9876543210");
        Program.Type("emailInput", email);
        Program.Type("RegistrationPage/passwordInput", "secret1");
        Program.Type("confirmPasswordInput", "secret1");
        Click("RegistrationPage/registerButton");
    }

    [Fact]
    public void RegistrationMakesAnAccountAndFillsTheDashboard()
    {
        ToDash();
        // A fresh GUID keeps the address unused on the shared server, so only the second attempt
        // meets the duplicate check.
        string email = System.Guid.NewGuid().ToString("N") + "@x.io";
        Register(email);
        // typing is or-ed with whether coinsText reads 10 at each check, so it stays true once
        // that value was seen. This shows the balance counts up to 1000 rather than appearing at
        // once.
        bool typing = false;
        Assert.True(Until(() => (typing |= Text("coinsText") == "10") && Text("coinsText") == "1000"));
        Assert.True(typing);
        Assert.Matches("^GK\\d{8}$", Text("loggedIDText"));
        Assert.False(Shows("LoginPage") || Shows("RegistrationPage"));

        // Clearing the stored login and reloading Dash brings back the login screen. Run lets the
        // frame that performs the load happen before the same address is registered again.
        GS.instance.ClearLoginData();
        SceneManager.LoadScene("Dash");
        Player.Run(0.1f);
        Register(email);
        Assert.True(Until(() => Text("emailError") == "Email already exists!"));
    }

    [Fact]
    public void LoginKeepsTheTokenInMemoryAndConnectsTheSocket()
    {
        LoggedIn();
        Assert.False(string.IsNullOrEmpty(GS.instance.loginData.token));
        Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "login.json")));
        Assert.True(Until(() => GS.instance.globalSocket?.Connected == true));
        Assert.False(Shows("LoginPage"));
    }

    [Fact]
    public void KeypadEnterLogsInAndRefusalsShowTheServersMessage()
    {
        ToDash();
        // The new account's password is secret1, so wrong1 is refused with a toast while the login
        // page stays up.
        var (acnumber, _) = Server.Shared.NewAccount();
        Program.Type("accountInput", acnumber);
        Program.Type("passwordInput", "wrong1");
        Click("enterButton");
        Assert.True(Until(() => Toast("Invalid password")));
        Assert.True(Shows("LoginPage"));

        // An unknown account number is reported under the account field, not as a toast.
        Login("GK99999999x");
        Assert.True(Until(() => Text("accountErrorText") == "Account not found"));

        Program.Type("accountInput", acnumber);
        Program.Type("passwordInput", "secret1");
        // Press only queues the key; it counts as down in the next frame that Until runs.
        Player.Press(KeyCode.KeypadEnter);
        Assert.True(Until(() => Text("loggedIDText") == acnumber && !Shows("LoginPage")));
    }

    [Fact]
    public void LogoutClosesTheSocketAndClearsTheSession()
    {
        LoggedIn();
        Assert.True(Until(() => GS.instance.globalSocket?.Connected == true));
        Click("logoutButton");
        Assert.Equal("Are you sure you want to logout?", Text("QuitPopup(Clone)/messageText"));
        Click("yesButton");
        Assert.True(Until(() => GS.instance.globalSocket == null));
        // Logout leaves savedLoginJson as an empty string, not null.
        Assert.Equal("", GS.instance.savedLoginJson);
        Assert.True(Shows("LoginPage"));
    }

    [Fact]
    public void DeletedAccountIsRefusedAtTheNextLogin()
    {
        var (acnumber, token) = LoggedIn();
        Click("delateAccountButton");
        Assert.Equal("Are you sure you want to delete this account?", Text("QuitPopup(Clone)/messageText"));
        Click("yesButton");
        Assert.True(Until(() => Shows("LoginPage") && !Shows("LoadingPage")));
        Assert.Contains("Your account is deleted", Server.Shared.Send(HttpMethod.Get, "api/users/profile", token));

        Player.Run(0.5f);
        Login(acnumber);
        // The refusal is logged with its 403 status, and the player ends on the Dash login page
        // with the ID text emptied.
        Assert.True(Until(() => Logged("Account Deleted (403)")));
        Assert.True(Until(() => Player.scene == "Dash" && Shows("LoginPage") && Text("loggedIDText") == ""));
    }

    [Fact]
    public void ExpiredTokenLogsOut()
    {
        // A separate server built with 1 is disposed at the end. The 1.2 seconds of frames before
        // Play mean its request meets an expired token.
        using var server = new Server(1);
        LoggedIn(server);
        Player.Run(1.2f);
        Click("playButton");
        Assert.True(Until(() => Logged("Access token expired. Logging out")));
        Assert.True(Until(() => Player.scene == "Dash" && Shows("LoginPage")));
        Assert.Null(GS.instance.globalSocket);
        Assert.Equal("", GS.instance.savedLoginJson);
        // Logging out on expiry also stops the sound, seen only in the log.
        Assert.True(Logged("[sound] stop"));
    }

    [Fact]
    public void UnreachableProfileShowsTheTimeoutPopupAndRetryFillsTheDashboard()
    {
        var (acnumber, _) = LoggedIn();
        // Points the game at a loopback port where the server is not, so the profile request made
        // on reloading Dash fails.
        GS.instance.URL = "http://127.0.0.1:9/";
        SceneManager.LoadScene("Dash");
        Assert.True(Until(() => Shows("TimeoutPopup(Clone)")));
        Assert.Equal("Request Timed Out!\nPlease check your internet and try again.", Text("TimeoutPopup(Clone)/messageText"));
        Assert.Equal("", Text("loggedIDText"));

        GS.instance.URL = Server.Shared.Url;
        Player.Run(1f);
        Click("retryButton");
        Assert.True(Until(() => Text("loggedIDText") == acnumber && Text("coinsText") == "1000"));
    }

    [Fact]
    public void LoginOnAnotherDeviceForcesLogout()
    {
        var (acnumber, _) = LoggedIn();
        Assert.True(Until(() => GS.instance.globalSocket?.Connected == true));
        // A login from this device's own identifier leaves the session alone, as the check after
        // half a second shows. Only another device id forces the logout.
        Server.Shared.Send(HttpMethod.Post, "api/users/login", null, "{\"acnumber\":\"" + acnumber + "\",\"password\":\"secret1\",\"deviceId\":\"" + SystemInfo.deviceUniqueIdentifier + "\"}");
        Player.Run(0.5f);
        Assert.False(Shows("ForceLogoutPopup(Clone)") || Shows("LoginPage"));
        Server.Shared.Send(HttpMethod.Post, "api/users/login", null, "{\"acnumber\":\"" + acnumber + "\",\"password\":\"secret1\",\"deviceId\":\"another\"}");
        Assert.True(Until(() => Shows("ForceLogoutPopup(Clone)")));
        // The popup counts down from 5. The login page must not appear before the count reaches 1,
        // and must appear within 3 more seconds.
        Assert.Equal("LOG OUT IN 5...", Text("TimeInfoText (Legacy) (1)"));
        Assert.True(Until(() => Text("TimeInfoText (Legacy) (1)") == "LOG OUT IN 1..."));
        Assert.False(Shows("LoginPage"));
        Assert.True(Until(() => Shows("LoginPage") && !Shows("ForceLogoutPopup(Clone)"), 3));
        Assert.Equal("", GS.instance.savedLoginJson);

        Player.Run(0.2f);
        Login(acnumber);
        Assert.True(Until(() => GS.instance.globalSocket?.Connected == true && !Shows("LoginPage")));
        // With no popup prefab, the forced logout falls back to a toast and still reaches the
        // login page within half a second.
        GS.instance.forceLogoutPopupPrefab = null;
        Server.Shared.Send(HttpMethod.Post, "api/users/login", null, "{\"acnumber\":\"" + acnumber + "\",\"password\":\"secret1\",\"deviceId\":\"third\"}");
        Assert.True(Until(() => Toast("Your account was logged in on another device")));
        Assert.True(Until(() => Shows("LoginPage"), 0.5f));
    }

    [Fact]
    public void NoNetworkAtLoginShowsTheAlertAndSendsNothing()
    {
        ToDash();
        Application.internetReachability = NetworkReachability.NotReachable;
        // With reachability NotReachable, the alert appears and no Login Payload line is logged,
        // so no request was prepared.
        Login("GK00000001");
        Player.Run(0.2f);
        Assert.True(Shows("LoginPage/InternetAlertPopup(Clone)"));
        Assert.False(Logged("Login Payload"));
    }
}
