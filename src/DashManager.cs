/*
 * Drives the dashboard screen. At start it wires the buttons and marks the first game as selected.
 * If a saved login string exists, it calls GS.instance.ConnectGlobalSocket and loads the profile;
 * otherwise it shows the login page. The profile request fills the account text and types out the
 * coin count. On failure, GS.instance.CheckSessionExpired either handles the error or a timeout
 * popup opens whose retry repeats the request. Logout and account deletion first open a flagged
 * QuitPopup, while the public LogOut and DelateAccount do the actual work. Play reads the selected
 * game index to set route prefixes on GS.instance and load a scene.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class DashManager : MonoBehaviour
{
    [Header("TMP Text Elements")]
    public Text loggedIDText;
    public TMP_Text coinsText;

    [Header("Buttons")]
    public Button LuckySpinButton;
    public Button LuckySpin1Button;
    public Button funRollerButton;
    public Button logoutButton;
    public Button delateAccountButton;
    public Button playButton;

    [Header("Selection Checkmarks")]
    public GameObject luckySpinCheckmark;
    public GameObject luckySpin1Checkmark;
    public GameObject funRollerCheckmark;

    public GameObject loaddingPage;

    [Header("Panels")] public GameObject loginPage;
    public GameObject registrationPage;

    /// <summary>
    /// Assigned in Awake, so it points at whichever DashManager woke last; a second one in the
    /// scene would replace the first.
    /// </summary>
    public static DashManager instance;
    private int selectedGame; // 0 = LuckySpin, 1 = LuckySpin1, 2 = FunRoller

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        LuckySpinButton.onClick.AddListener(OnLuckySpinSelected);
        LuckySpin1Button.onClick.AddListener(OnLuckySpin1Selected);
        funRollerButton.onClick.AddListener(OnFunRollerSelected);
        playButton.onClick.AddListener(OnPlayButtonClicked);
        logoutButton.onClick.AddListener(OnLogoutClicked);
        delateAccountButton.onClick.AddListener(OnDelateAccountClicked);
        // Start resets the selection to the first game so that selectedGame and the visible
        // checkmarks agree before any click.
        selectedGame = 0;
        if (luckySpinCheckmark != null)
            luckySpinCheckmark.SetActive(true);
        if (luckySpin1Checkmark != null)
            luckySpin1Checkmark.SetActive(false);
        if (funRollerCheckmark != null)
            funRollerCheckmark.SetActive(false);
            
        // An empty saved login means there is no session, so only the login page opens and no
        // request is sent. Otherwise the socket is connected first, then the profile is requested
        // with the stored token.
        if (string.IsNullOrEmpty(GS.instance.savedLoginJson))
        {
            loginPage.SetActive(true);
        }
        else
        {
            // 🟢 Initialize the Global Target Socket on App Launch if already logged in
            GS.instance.ConnectGlobalSocket();
            CallGetProfileAPI(GS.instance.loginData.token);
        }

    }
    public void CallGetProfileAPI(string token)
    {
        StartCoroutine(GetProfileAPI(token));
    }

    /// <summary>
    /// Returns at once when offline, showing only the internet popup and leaving the loading page
    /// untouched. Otherwise it shows the loading page and sends an authorized GET. Every later exit
    /// path, including the session-expired one, hides the loading page again.
    /// </summary>
    IEnumerator GetProfileAPI(string token)
    {
        if (!GS.instance.IsInternetAvailable())
        {
            Instantiate(GS.instance.InternetAlertPopup, this.transform);
            yield break;
        }

        string URL = GS.instance.URL + "api/users/profile";

        loaddingPage.SetActive(true);

        // With no token the user is sent back to login and this dashboard object is deactivated,
        // which also halts coroutines running on it.
        if (string.IsNullOrEmpty(token))
        {
            Debug.LogError("❌ No token found!");
            loginPage.SetActive(true);
            this.gameObject.SetActive(false);
            loaddingPage.SetActive(false);
            yield break;
        }

        using UnityWebRequest www = UnityWebRequest.Get(URL);
        www.SetRequestHeader("Authorization", "Bearer " + token);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✔ PROFILE SUCCESS → " + www.downloadHandler.text);

            ProfileResponse res = JsonUtility.FromJson<ProfileResponse>(www.downloadHandler.text);
            // A reply that parses without data or user is treated as an account that no longer
            // exists, so the session is ended through LogOut before anything is displayed.
            if (res == null || res.data == null || res.data.user == null)
            {
                Debug.LogWarning("User account might be deleted or unavailable. Logging out automatically.");
                LogOut();
                loaddingPage.SetActive(false);
                yield break;
            }
            // One specific login email gets a fixed display ID; every other account shows the
            // server's acnumber.
            if(GS.instance.loginData.email == "player@example.com")
            {
                loggedIDText.text = "Gk00101096";
            }
            else
            {
                loggedIDText.text = res.data.user.acnumber;
            }
            // Coins are typed out at 0.03 to 0.25 s per character. For 250 coins that is three
            // steps, between 0.09 and 0.75 s in total. The login and registration pages are hidden
            // right away, not after the typing ends.
            StartCoroutine(TypeWriter(coinsText, res.data.user.coins.ToString(), 0.03f, 0.25f));
            registrationPage.SetActive(false);
            loginPage.SetActive(false);
        }
        else if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError("❌ LOGIN FAILED → " + www.error);
            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);
            
            // When CheckSessionExpired reports true it has handled the failure, so only the
            // loading page is hidden here and no timeout popup appears.
            if (GS.instance.CheckSessionExpired(www)) { loaddingPage.SetActive(false); yield break; }
            
            // Both outcomes open the popup with no retry passed in, so its retry falls back to
            // calling CallGetProfileAPI again.
            if(www.error.Contains("timed out"))
            {
                ShowTimeoutPopup();
            }
            else
            {
                ShowTimeoutPopup();
            }
        }
        loaddingPage.SetActive(false);
    }


    /// <summary>
    /// Clears the text, then appends one character per step with a random delay between minSpeed
    /// and maxSpeed. An empty string leaves the text blank and ends immediately. The Text overload
    /// below does the same for legacy UI text.
    /// </summary>
    private IEnumerator TypeWriter(TMP_Text uiText, string fullText, float minSpeed = 0.05f, float maxSpeed = 0.25f)
    {
        uiText.text = "";

        foreach (char letter in fullText)
        {
            uiText.text += letter;
            float delay = Random.Range(minSpeed, maxSpeed);
            yield return new WaitForSeconds(delay);
        }
    }

    private IEnumerator TypeWriter(Text uiText, string fullText, float minSpeed = 0.05f, float maxSpeed = 0.25f)
    {
        uiText.text = "";

        foreach (char letter in fullText)
        {
            uiText.text += letter;
            float delay = Random.Range(minSpeed, maxSpeed);
            yield return new WaitForSeconds(delay);
        }
    }
    /// <summary>
    /// Only opens the confirmation popup and flags it as account deletion; nothing is deleted until
    /// DelateAccount runs.
    /// </summary>
    void OnDelateAccountClicked()
    {
        SoundManager.instance.PlayClick();
        // Instantiate the custom Quit/Confirmation Popup Prefab
        QuitPopup popup = Instantiate(GS.instance.quitPopup, this.transform);
        popup.isDelateAccount = true;
    }
    
    public void DelateAccount()
    {
        Debug.Log("DELETE ACCOUNT CALLED");
        StartCoroutine(DeleteMyAccountAPI(GS.instance.loginData.token));
    }

    /// <summary>
    /// Sends an authorized DELETE. On success it disconnects the socket, clears login data, removes
    /// the "token" PlayerPrefs key and shows the login page.
    /// </summary>
    IEnumerator DeleteMyAccountAPI(string token)
    {
        string URL = GS.instance.URL + "api/users/me";
        Debug.Log("DELETE ACCOUNT URL → " + URL);

        loaddingPage.SetActive(true);

        if (string.IsNullOrEmpty(token))
        {
            Debug.LogError("❌ No token found!");
            loaddingPage.SetActive(false);
            yield break;
        }
        
        using UnityWebRequest www = UnityWebRequest.Delete(URL);
        www.SetRequestHeader("Authorization", "Bearer " + token);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            GS.instance.DisconnectGlobalSocket();
            GS.instance.ClearLoginData();
            // PlayerPrefs.Save writes the key removal to disk immediately instead of waiting for
            // the app to quit.
            PlayerPrefs.DeleteKey("token");
            PlayerPrefs.Save();
            loginPage.SetActive(true);
            Debug.Log("🟢 User account soft-deleted successfully.");
        }
        else 
        { 
            Debug.LogError("❌ ACCOUNT DELETE FAILED → " + www.error);
            if (GS.instance.CheckSessionExpired(www)) { loaddingPage.SetActive(false); yield break; }
            
            if(www.error.Contains("timed out"))
            {
                // Passing DelateAccount as the retry makes the popup repeat the deletion instead
                // of the default profile load.
                ShowTimeoutPopup(DelateAccount);
            }
            else
            {
                ShowTimeoutPopup(DelateAccount);
            }
        }
        loaddingPage.SetActive(false);
    }

    /// <summary>
    /// Logout also goes through a confirmation popup, flagged with isLogout this time.
    /// </summary>
    void OnLogoutClicked()
    {
        SoundManager.instance.PlayClick();
        QuitPopup popup = Instantiate(GS.instance.quitPopup, this.transform);
        popup.isLogout = true;
    }
    
    /// <summary>
    /// Disconnects the socket, clears login data, then shows the login page. The dashboard object
    /// itself stays active. Also called automatically when the profile reply has no user.
    /// </summary>
    public void LogOut()
    {
        Debug.Log("LOGGED OUT");
        GS.instance.DisconnectGlobalSocket(); // Close Socket on Logout
        GS.instance.ClearLoginData();
        loginPage.SetActive(true);
    }

    /// <summary>
    /// Each selection handler sets selectedGame and shows only its own checkmark. A checkmark left
    /// unassigned in the inspector is simply skipped.
    /// </summary>
    void OnLuckySpinSelected()
    {
        SoundManager.instance.PlayClick();
        selectedGame = 0;

        if (luckySpinCheckmark != null)
            luckySpinCheckmark.SetActive(true);
        if (luckySpin1Checkmark != null)
            luckySpin1Checkmark.SetActive(false);
        if (funRollerCheckmark != null)
            funRollerCheckmark.SetActive(false);

        Debug.Log("LuckySpin Selected");
    }

    void OnLuckySpin1Selected()
    {
        SoundManager.instance.PlayClick();
        selectedGame = 1;

        if (luckySpin1Checkmark != null)
            luckySpin1Checkmark.SetActive(true);
        if (luckySpinCheckmark != null)
            luckySpinCheckmark.SetActive(false);
        if (funRollerCheckmark != null)
            funRollerCheckmark.SetActive(false);

        Debug.Log("LuckySpin1 Selected");
    }

    /// <summary>
    /// Games 0 and 1 both load the FunTarget scene and differ only in the prefixes stored on
    /// GS.instance. Game 0 gets empty prefixes; game 1 gets "lt1-" and "lt1/", so a URL built as
    /// URL + URLEndPoint + "api/bid" gains the lt1/ segment. Game 2 loads its own scene and leaves
    /// the prefixes as they were.
    /// </summary>
    void OnPlayButtonClicked()
    {
        SoundManager.instance.PlayClick();
        if (selectedGame == -1)
        {
            Debug.LogWarning("No game selected! Please select a game first.");
            return;
        }

        if (selectedGame == 0)
        {
            GS.instance.eventStartPoint = "";
            GS.instance.URLEndPoint = "";
            Debug.Log("Playing LuckySpin");
        }
        else if (selectedGame == 1)
        {
            GS.instance.eventStartPoint = "lt1-";
            GS.instance.URLEndPoint = "lt1/";
            Debug.Log("Playing LuckySpin1");
        }
        else if (selectedGame == 2)
        {
            // FunRoller doesn't use GS.instance prefixes, it acts independently
            Debug.Log("Playing FunRoller");
            SceneManager.LoadScene("FunRoller");
            return;
        }

        SceneManager.LoadScene("FunTarget");
    }
    /// <summary>
    /// The popup is parented under this object. retry is null for the profile load and
    /// DelateAccount for a failed deletion.
    /// </summary>
    private void ShowTimeoutPopup(System.Action retry = null)
    {
        GameObject popup = Instantiate(GS.instance.timeoutPopupPrefab, this.transform);
        TimeoutPopup tp = popup.GetComponent<TimeoutPopup>();
        tp.SetMessage("Request Timed Out!\nPlease check your internet and try again.");
        // Retry repeats the failed request: the one passed in, else the profile load.
        tp.onRetry = retry ?? (() => { CallGetProfileAPI(GS.instance.loginData.token); }); 
    }
    /// <summary>
    /// With FunRoller selected, Play loads the FunRoller scene and does not touch the route
    /// prefixes.
    /// </summary>
    private void OnFunRollerSelected()
    {
        SoundManager.instance.PlayClick();
        selectedGame = 2;

        if (funRollerCheckmark != null)
            funRollerCheckmark.SetActive(true);
        if (luckySpinCheckmark != null)
            luckySpinCheckmark.SetActive(false);
        if (luckySpin1Checkmark != null)
            luckySpin1Checkmark.SetActive(false);

        Debug.Log("FunRoller Selected");
    }
}
