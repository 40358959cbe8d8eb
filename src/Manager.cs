/*
 * Runs the in-game header. On Start it shows the loading page, hides it after a fixed two seconds,
 * fetches the profile to show coins with two decimals, and starts a one-second countdown from
 * startTime. The exit button opens a QuitPopup flagged as exit, placed on the button's canvas when
 * it has one.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.Networking;

public class Manager : MonoBehaviour
{
    public static Manager instance;

    public int startTime = 60;
    [Header("Score From Dashboard")] public TMP_Text scoreText;

    [Header("Timer System")] public TMP_Text timerText;

    private int currentTime;
    /// <summary>
    /// Guards StartTimer so that a second call during a countdown does not start another coroutine.
    /// It is cleared once the count reaches zero.
    /// </summary>
    private bool isTimerRunning = false;

    [Header("Loading Page")] public GameObject loadingPage;

    [Header("Exit System")] public Button exitButton;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        ShowLoading();

        StartCoroutine(InitGame());

        GetProfileFromServer();

        currentTime = startTime;
        StartTimer();

        exitButton.onClick.AddListener(OnExitClicked);
    }
    
    public void GetProfileFromServer()
    {
        StartCoroutine(GetProfileAPI(GS.instance.loginData.token));
    }

    IEnumerator GetProfileAPI(string token)
    {
        if (!GS.instance.IsInternetAvailable())
        {
            Instantiate(GS.instance.InternetAlertPopup, this.transform);
            yield break;
        }

        string URL = GS.instance.URL + "api/users/profile";

        using UnityWebRequest www = UnityWebRequest.Get(URL);
        www.SetRequestHeader("Authorization", "Bearer " + token);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            ProfileResponse res = JsonUtility.FromJson<ProfileResponse>(www.downloadHandler.text);
            // coins passes through a float parameter and is formatted with two decimals, so 150
            // shows as 150.00.
            UpdateScoreUI(res.data.user.coins);
        }
        else
        {
            Debug.LogError("Profile API Failed: " + www.error);
        }
    }

    private void UpdateScoreUI(float amount)
    {
        scoreText.text = amount.ToString("0.00");
    }

    // ================= TIMER FUNCTIONS =================
    public void StartTimer()
    {
        if (!isTimerRunning)
        {
            isTimerRunning = true;
            StartCoroutine(TimerCoroutine());
        }
    }

    IEnumerator TimerCoroutine()
    {
        // Shows the current value, waits, then decrements, so a startTime of 60 displays 01:00
        // first and 00:00 about 60 seconds later. A startTime of zero or less skips the loop and
        // shows 00:00.
        while (currentTime > 0)
        {
            UpdateTimerUI();
            yield return new WaitForSeconds(1f);
            currentTime--;
        }

        currentTime = 0;
        UpdateTimerUI();
        isTimerRunning = false;
        Debug.Log("Timer Finished");
    }

    void UpdateTimerUI()
    {
        // For 75 seconds: 75 / 60 = 1 and 75 % 60 = 15, shown as 01:15.
        int minutes = currentTime / 60;
        int seconds = currentTime % 60;

        timerText.text = string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    public void ShowLoading()
    {
        if (loadingPage != null)
            loadingPage.SetActive(true);
    }

    public void HideLoading()
    {
        if (loadingPage != null)
            loadingPage.SetActive(false);
    }

    IEnumerator InitGame()
    {
        // Hides the loading page after two seconds whether or not the profile request has
        // finished.
        yield return new WaitForSeconds(2f);

        HideLoading();
    }

    public void CallProfileAPI()
    {
        ShowLoading();
        StartCoroutine(GetProfileAPI());
    }

    IEnumerator GetProfileAPI()
    {
        string URL = "your_api_url";

        UnityWebRequest www = UnityWebRequest.Get(URL);
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("Success");
        }
        else
        {
            Debug.LogError("Failed");
        }

        HideLoading();
    }

    public void OnExitClicked()
    {
        SoundManager.instance.PlayClick();
        Transform parentObj = transform;
        // Placing the popup on the canvas that holds the exit button keeps it inside that canvas;
        // without one it falls back to this object.
        if (exitButton != null)
        {
            Canvas canvas = exitButton.GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                parentObj = canvas.transform;
            }
        }
        QuitPopup popup = Instantiate(GS.instance.quitPopup, parentObj);
        popup.isExit = true;
    }
}
