/*
 * A registration form that validates the mobile, email, password and confirmation fields and shows
 * one error per field. If all pass, it posts them with the device's unique identifier as JSON to
 * the server's register endpoint. Registration starts from the register button or from either
 * Enter key, checked every frame while the component is active. On success the access token is
 * saved with the email through GS and handed to DashManager to fetch the profile. On failure the
 * loading page is hidden, and a duplicate email shows a message under the email field. The eye
 * buttons switch each password field between masked and plain text.
 */
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class RegistrationManager : MonoBehaviour
{
    public DashManager dashManager;
    public InputField mobileInput, emailInput, passwordInput, confirmPasswordInput;
    public Text mobileError, emailError, passwordError, confirmPasswordError;
    public Button registerButton;
    public Button backButton;
    public Button passwordEyeButton, confirmPasswordEyeButton;
    public Image passwordEyeImage, confirmPasswordEyeImage;
    public Sprite eyeOpenSprite, eyeCloseSprite;
    /// <summary>
    /// Both start false, meaning masked; Start sets the Password content type to match.
    /// </summary>
    private bool showPassword = false;
    private bool showConfirmPassword = false;

    void Start()
    {
        registerButton.onClick.AddListener(OnRegisterClicked);
        backButton.onClick.AddListener(OnBackClicked);
        passwordEyeButton.onClick.AddListener(TogglePassword);
        confirmPasswordEyeButton.onClick.AddListener(ToggleConfirmPassword);

        passwordInput.contentType = InputField.ContentType.Password;
        confirmPasswordInput.contentType = InputField.ContentType.Password;
        // ForceLabelUpdate redraws the text so the content-type change shows at once.
        passwordInput.ForceLabelUpdate();
        confirmPasswordInput.ForceLabelUpdate();
    }

    void Update()
    {
        // Enter key detection for Registration
        if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
        {
            // Takes the same path as the button, including the click sound and full validation.
            OnRegisterClicked();
        }
    }

    void OnEnable()
    {
        // Runs each time the object is enabled, so coming back to the form shows empty fields and
        // no stale errors.
        ClearFields();
        ClearErrors();
    }

    void ClearFields()
    {
        mobileInput.text = "";
        emailInput.text = "";
        passwordInput.text = "";
        confirmPasswordInput.text = "";

    }


    void ClearErrors()
    {
        mobileError.text = "";
        emailError.text = "";
        passwordError.text = "";
        confirmPasswordError.text = "";
    }


    void OnBackClicked()
    {
        SoundManager.instance.PlayClick();

        Debug.Log("Back clicked!");
        // Back switches to DashManager's login page and deactivates this form; OnEnable clears it
        // when it is shown again.
        dashManager.loginPage.SetActive(true);
        gameObject.SetActive(false);
    }


    void TogglePassword()
    {
        SoundManager.instance.PlayClick();

        // True means visible: the field uses the Standard content type and shows the open-eye
        // sprite.
        showPassword = !showPassword;

        passwordInput.contentType = showPassword
            ? InputField.ContentType.Standard
            : InputField.ContentType.Password;

        passwordEyeImage.sprite = showPassword ? eyeOpenSprite : eyeCloseSprite;

        passwordInput.ForceLabelUpdate();
    }

    void ToggleConfirmPassword()
    {
        SoundManager.instance.PlayClick();

        showConfirmPassword = !showConfirmPassword;

        confirmPasswordInput.contentType = showConfirmPassword
            ? InputField.ContentType.Standard
            : InputField.ContentType.Password;

        confirmPasswordEyeImage.sprite = showConfirmPassword ? eyeOpenSprite : eyeCloseSprite;

        confirmPasswordInput.ForceLabelUpdate();
    }

    void OnRegisterClicked()
    {
        SoundManager.instance.PlayClick();

        // Every field is checked even after an earlier one fails, so all errors appear together.
        ClearErrors();

        // Mobile and email are trimmed; passwords are used exactly as typed, so spaces count.
        string mobile = mobileInput.text.Trim();
        string email = emailInput.text.Trim();
        string password = passwordInput.text;
        string confirmPassword = confirmPasswordInput.text;

        bool isValid = true;

        // 🔍 Basic Validations
        if (string.IsNullOrEmpty(mobile))
        {
            mobileError.text = "Please enter mobile number";
            isValid = false;
        }
        else if (!Regex.IsMatch(mobile, @"^[0-9]{10}$"))
        {
            mobileError.text = "Please enter 10-digit mobile number";
            isValid = false;
        }

        if (string.IsNullOrEmpty(email))
        {
            emailError.text = "Please enter email ID";
            isValid = false;
        }
        else if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
        {
            emailError.text = "Please enter valid email ID";
            isValid = false;
        }

        if (string.IsNullOrEmpty(password))
        {
            passwordError.text = "Please enter password";
            isValid = false;
        }
        else if (password.Length < 6 && password.Length < 10)
        {
            passwordError.text = "Please enter atleast 6 characters password";
            isValid = false;
        }

        if (string.IsNullOrEmpty(confirmPassword))
        {
            confirmPasswordError.text = "Please enter confirm password";
            isValid = false;
        }
        else if (confirmPassword != password)
        {
            confirmPasswordError.text = "Password must be match";
            isValid = false;
        }

        // 🚫 Validation fail hui to yahin ruk jao
        if (!isValid)
            return;

       // Registration API call
        StartCoroutine(RegisterAPI(mobile, email, password));

    }


    IEnumerator RegisterAPI(string mobile, string email, string password)
    {
        // When offline, the internet alert is spawned under this object and the coroutine ends
        // before the loading page is shown.
        if (!GS.instance.IsInternetAvailable())
        {
            Instantiate(GS.instance.InternetAlertPopup, transform);
            yield break;
        }


        // After success the loading page stays up; only the failure paths below turn it off.
        dashManager.loaddingPage.SetActive(true);

        string url = GS.instance.URL + "api/users/register";
        string uniqueId = SystemInfo.deviceUniqueIdentifier;

        // Each value goes through EscapeJson, so quotes and backslashes in it are escaped inside
        // the hand-built JSON.
        string jsonData = "{\"mobile\":\"" + EscapeJson(mobile) + "\",\"email\":\"" + EscapeJson(email) + "\",\"password\":\"" + EscapeJson(password) + "\",\"deviceId\":\"" + EscapeJson(uniqueId) + "\"}";
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);

        using UnityWebRequest www = new UnityWebRequest(url, "POST");
        www.uploadHandler = new UploadHandlerRaw(bodyRaw);
        www.downloadHandler = new DownloadHandlerBuffer();
        www.SetRequestHeader("Content-Type", "application/json");

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✔ Registration Success");
            // The response is parsed as LoginResult, and the access token is read from its data
            // field.
            LoginResult result =
                        JsonUtility.FromJson<LoginResult>(www.downloadHandler.text);
            string token = result.data.accessToken;
            Debug.Log("🔥 TOKEN received");

            GS.instance.SaveLoginData(email, token);
            dashManager.CallGetProfileAPI(token);
        }

        else
        {
            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);
            // When GS reports an expired session, the loader is hidden and the duplicate-email
            // check is skipped.
            if (GS.instance.CheckSessionExpired(www))
            {
                dashManager.loaddingPage.SetActive(false);
                yield break; // Stop
            }
            // A duplicate email is detected by a substring match on the raw response body.
            if (www.downloadHandler.text.Contains("Email already exists"))
            {
                emailError.text = "Email already exists!";
            }

            dashManager.loaddingPage.SetActive(false);
        }
    }

    /// <summary>
    /// Backslashes are doubled before quotes are escaped, so a\b becomes a\\b and a"b becomes a\"b;
    /// null or empty input is returned unchanged.
    /// </summary>
    static string EscapeJson(string value)
    {
        if (string.IsNullOrEmpty(value))
            return value;

        return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    }
}
