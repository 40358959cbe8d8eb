/*
 * Drives the login page: it checks the account and password fields, posts them with the device ID
 * as JSON, and reads the reply. A rejected login shows the server's message as a toast or an error
 * text. A successful one stores the token in GS, opens the global socket and hands off to
 * DashManager to load the profile. LoginResult and LoginResultData mirror the response for
 * JsonUtility.
 */
using System.Collections;
using EasyUI.Toast;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// JsonUtility maps fields by name; any field missing from the reply keeps its default of 0 or
/// null.
/// </summary>
[System.Serializable]
public class LoginResult
{
    public int statusCode;
    public int status;
    public string message;
    public LoginResultData data;
}

[System.Serializable]
public class LoginResultData
{
    public string accessToken;
}

public class LoginManager : MonoBehaviour
{
    public DashManager dashManager;
    public InputField accountInput;
    public InputField passwordInput;
    public Text accountErrorText;
    public Text passwordErrorText;
    public Button registerButton;
    public Button enterButton;
    public Button closeButton;
    public GameObject Registration_Page;

    public Button passwordEyeButton;
    public Image passwordEyeImage;
    public Sprite eyeOpenSprite;
    public Sprite eyeCloseSprite;
    private bool showPassword = false;

    void Start()
    {
        enterButton.onClick.AddListener(OnEnterClicked);
        registerButton.onClick.AddListener(OnRegisterClicked);
        closeButton.onClick.AddListener(OnCloseClicked);


        passwordEyeButton.onClick.AddListener(TogglePassword);

        // The password starts hidden; ForceLabelUpdate redraws the text already typed under the
        // new content type.
        passwordInput.contentType = InputField.ContentType.Password;
        passwordInput.ForceLabelUpdate();
    }
    void Update()
    {
        // Either Enter key, the keypad one or the main Return key, submits the login.
        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            OnEnterClicked();
        }
    }
    void OnEnable()
    {
        // Runs each time the page is shown again, for example on return from registration, so old
        // input and errors are gone.
        ClearFields();
        ClearErrors();
    }
    void ClearFields()
    {
        accountInput.text = "";
        passwordInput.text = "";
    }
    void ClearErrors()
    {
        accountErrorText.text = "";
        passwordErrorText.text = "";
    }
    void OnRegisterClicked()
    {
SoundManager.instance.PlayClick();
        this.gameObject.SetActive(false);
        Registration_Page.SetActive(true);
    }
    void OnCloseClicked()
    {
        SoundManager.instance.PlayClick();
QuitPopup popup = Instantiate(GS.instance.quitPopup, transform);
        popup.isClose = true;
    }


    void TogglePassword()
    {
SoundManager.instance.PlayClick();
showPassword = !showPassword;

        // Standard shows the typed characters in plain text; Password masks them.
        passwordInput.contentType = showPassword
            ? InputField.ContentType.Standard
            : InputField.ContentType.Password;

        passwordEyeImage.sprite = showPassword ? eyeOpenSprite : eyeCloseSprite;

        passwordInput.ForceLabelUpdate();
    }

    void OnEnterClicked()
    {
SoundManager.instance.PlayClick();
ClearErrors();

        string accNo = accountInput.text;
        string password = passwordInput.text;

        bool isValid = true;

        // Both fields are checked before returning, so both errors can show at once. For example,
        // a 5-character account and an empty password set both messages.
        if (string.IsNullOrEmpty(accNo))
        {
            accountErrorText.text = "Please enter account number";
            isValid = false;
        }
        else if (accNo.Length < 10)
        {
            accountErrorText.text = "Please enter atleast 10 characters";
            isValid = false;
        }

        if (string.IsNullOrEmpty(password))
        {
            passwordErrorText.text = "Please enter password";
            isValid = false;
        }
        else if (password.Length < 6 && password.Length < 10)
        {
            passwordErrorText.text = "Please enter atleast 6 characters password";
            isValid = false;
        }


        if (!isValid) return;

        Debug.Log("accno = " + accNo);
        StartCoroutine(LoginAPI(accNo, password));
    }

    /// <summary>
    /// Backslashes are escaped before quotes; the other order would double the backslash added for
    /// each quote. For example, a"b becomes a\"b, and null becomes an empty string.
    /// </summary>
    static string EscapeJson(string value)
    {
        if (value == null) return "";
        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }

    IEnumerator LoginAPI(string acnumber, string password)
    {
        // When offline, only the alert popup appears; no request is sent and the loading page is
        // not shown.
        if (!GS.instance.IsInternetAvailable())
        {
            Instantiate(GS.instance.InternetAlertPopup, transform);
            yield break;
        }

        // Each path below hides the loading page again, except a successful login, which leaves it
        // to DashManager.
        dashManager.loaddingPage.SetActive(true);

        // URL is joined directly to the path, so it has to end with a slash.
        string url = GS.instance.URL + "api/users/login";

        // Unique device ID
        string deviceId = SystemInfo.deviceUniqueIdentifier;

        // The body is built by hand in the form {"acnumber":"…","password":"…","deviceId":"…"},
        // with each value passed through EscapeJson.
        string jsonBody = "{\"acnumber\":\"" + EscapeJson(acnumber) + "\",\"password\":\"" + EscapeJson(password) + "\",\"deviceId\":\"" + EscapeJson(deviceId) + "\"}";

        Debug.Log("Login Payload prepared for: " + acnumber);
        byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonBody);

        using UnityWebRequest www = new UnityWebRequest(url, "POST");
        www.uploadHandler = new UploadHandlerRaw(bodyRaw);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/json");

        yield return www.SendWebRequest();

        // Success means the HTTP transfer succeeded; the server can still refuse the login inside
        // the body.
        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✔ LOGIN SUCCESS");

            LoginResult result = JsonUtility.FromJson<LoginResult>(www.downloadHandler.text);


            // A reply with status 0 and statusCode 200 is treated as a refused login, and its
            // message is shown as a toast.
            if (result.status == 0 && result.statusCode == 200)
            {

                string jsonResponse = www.downloadHandler.text;

                // Find "message"
                string key = "\"message\":";
                int keyIndex = jsonResponse.IndexOf(key);
                string message = "Something went wrong!";

                if (keyIndex != -1)
                {
                    // For a body like {"status":0,"message":"Invalid"}, the search finds
                    // "message":, moves past the next quote, and reads up to the closing quote,
                    // giving Invalid. If the key is absent, the default text stays.
                    int startQuote = jsonResponse.IndexOf("\"", keyIndex + key.Length) + 1;
                    int endQuote = jsonResponse.IndexOf("\"", startQuote);
                    message = jsonResponse.Substring(startQuote, endQuote - startQuote);
                }

                Toast.Show(message, 3f);
                dashManager.loaddingPage.SetActive(false);
                yield break;
            }


            string token = result.data.accessToken;
            Debug.Log("🔥 TOKEN received");
            Debug.Log("acnumber = " + acnumber);

            // The token is saved first because ConnectGlobalSocket reads it from GS.loginData and
            // returns early when it is empty.
            GS.instance.SaveLoginData(acnumber, token);

            // CALL GetProfile API
            GS.instance.ConnectGlobalSocket();
            dashManager.CallGetProfileAPI(token);
        }
        else
        {
            Debug.LogError("❌ LOGIN FAILED → " + www.error);
            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);

            // A 401 expired-token or 403 deleted-account reply is handled by GS, which reloads
            // Dash, so nothing more is done here.
            if (GS.instance.CheckSessionExpired(www))
            {
                dashManager.loaddingPage.SetActive(false);
                yield break;
            }

            // 🔥 EXTRACT MESSAGE
            string rawResponse = www.downloadHandler.text;

            string msgKey = "\"message\":";
            int msgIndex = rawResponse.IndexOf(msgKey);
            string errMessage = "Something went wrong!";

            if (msgIndex != -1)
            {
                int startQuote = rawResponse.IndexOf("\"", msgIndex + msgKey.Length) + 1;
                int endQuote = rawResponse.IndexOf("\"", startQuote);
                errMessage = rawResponse.Substring(startQuote, endQuote - startQuote);
            }

            // Show the server message
            accountErrorText.text = errMessage;

            dashManager.loaddingPage.SetActive(false);
        }

    }


}
