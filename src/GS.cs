/*
 * Keeps one GS object alive across scene loads as a shared hub: it holds the server address, the
 * popup prefabs and the login session, which is kept in memory only. Awake destroys any duplicate,
 * and the survivor wipes any stored credentials so every launch starts logged out. SaveLoginData
 * fills loginData, ConnectGlobalSocket reads its token to open a Socket.IO connection, and socket
 * callbacks on background threads push work into a queue that Update runs on the main thread.
 * CheckSessionExpired and the force-logout event both end in ExecuteForceLogout, which drops the
 * socket and session and reloads the Dash scene. Update also handles a double press of Escape and
 * the F11 full-screen toggle.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using EasyUI.Toast;
using SocketIOClient;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

using UnityEngine.SceneManagement;

public class GS : MonoBehaviour
{
    /// <summary>
    /// The one surviving GS, set in Awake; other scripts reach the session, URL and popups through
    /// it.
    /// </summary>
    public static GS instance;

    public string URL;
    public string URLEndPoint;
    public string eventStartPoint;
    public GameObject InternetAlertPopup;
    public GameObject timeoutPopupPrefab;
    public GameObject forceLogoutPopupPrefab;
    public QuitPopup quitPopup;
    public SocketIOUnity globalSocket;

    /// <summary>
    /// Socket.IO callbacks run on background threads, where Unity objects must not be touched, so
    /// they enqueue actions here and Update runs them on the main thread; ConcurrentQueue allows
    /// the enqueue and dequeue to happen on different threads.
    /// </summary>
    private readonly ConcurrentQueue<Action> mainThreadActions = new ConcurrentQueue<Action>();

    private void Awake()
    {
        // A second GS, for example one placed in a scene that is loaded again, destroys itself.
        // The return keeps it from running LoadLoginData, which deletes the login file and the
        // PlayerPrefs token.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);

        // Runs at startup so each launch begins with an empty session.
        LoadLoginData();

        Debug.Log("PERSISTENT PATH = " + Application.persistentDataPath);
    }

    void Start()
    {
        // Keeps the device screen from dimming or locking while the app runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void Update()
    {
        // Execute queued main-thread actions (for Socket.IO events arriving in background threads)
        while (mainThreadActions.TryDequeue(out var action))
        {
            action?.Invoke();
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Two presses less than doublePressDelay apart minimize the app. For example, a first
            // press at 10.0 s stores 10.0; a press at 10.3 s gives 0.3, which is under 0.4, so the
            // app is minimized; a press at 10.5 s gives 0.5 and only stores the new time.
            if (Time.time - lastBackPressTime < doublePressDelay)
            {
                // Double press → minimize app
                Application.runInBackground = true;

                AndroidJavaObject activity = null;
                using (AndroidJavaClass unityPlayer =
                       new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                }

                // moveTaskToBack(true) sends the Android activity to the background without
                // finishing it.
                activity.Call<bool>("moveTaskToBack", true);
            }
            else
            {
                lastBackPressTime = Time.time;
            }
        }
        if (Input.GetKeyDown(KeyCode.F11))
        {
            // F11 toggles the window mode: from full screen it goes to a 1280x720 window,
            // otherwise to a full-screen window at the display's native size.
            if (Screen.fullScreen)
            {
                Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
            }
            else
            {
                int screenWidth = Display.main.systemWidth;
                int screenHeight = Display.main.systemHeight;
                Screen.SetResolution(screenWidth, screenHeight, FullScreenMode.FullScreenWindow);
            }
        }
    }

    private float lastBackPressTime;
    private float doublePressDelay = 0.4f;

    /// <summary>
    /// Reachability only reports whether a network path exists, not whether the server answers.
    /// </summary>
    public bool IsInternetAvailable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }

    public void ShowInternetAlert(Transform alertPopup)
    {
        Instantiate(alertPopup, transform);
    }

    // ---------------- SAVE TOKEN -----------------
    public void SaveLoginData(string email, string token)
    {
        // The values go both into a fresh LoginData, which is serialized to savedLoginJson, and
        // into the shared loginData, where ConnectGlobalSocket reads the token.
        LoginData data = new LoginData();

        Debug.Log("email =>" + email);
        Debug.Log("token => [hidden]");

        data.email = loginData.email = email;
        data.token = loginData.token = token;

        // NEVER write login credentials to disc anymore!
        savedLoginJson = JsonUtility.ToJson(data);
        Debug.Log("🔥 SESSION SAVED IN MEMORY (Not on disk)");
    }

    // ---------------- CLEAR TOKEN -----------------
    public void ClearLoginData()
    {
        // The session is kept only in memory as `savedLoginJson`.
        savedLoginJson = "";
    }

    // ---------------- LOAD TOKEN -----------------
    public void LoadLoginData()
    {
        // 🔥 DELETE THE FILE COMPLETELY to prevent leftover tokens from triggering Auto-Login on cold boot!
        string path = Application.persistentDataPath + "/login.json";
        // Removes a login file left by earlier runs so it cannot be picked up at startup.
        if (File.Exists(path))
        {
            File.Delete(path);
            Debug.Log("🗑️ Old Login JSON Deleted to prevent auto-login");
        }

        savedLoginJson = "";
        if (loginData == null) loginData = new LoginData();
        loginData.email = "";
        loginData.token = "";
        
        // Ensure PlayerPrefs has no token
        PlayerPrefs.DeleteKey("token");
        // Save writes the key deletion to storage immediately rather than when the app exits.
        PlayerPrefs.Save();

        Debug.Log("⚠ Auto-Login Disabled. Credentials cleared from memory.");
    }

    // Store login data
    public string savedLoginJson = "";
    /// <summary>
    /// The live session; its token is sent in the socket handshake.
    /// </summary>
    public LoginData loginData;

    // ---------------- CHECK TOKEN EXPIRE -----------------
    public bool CheckSessionExpired(UnityWebRequest www)
    {
        // Check for expired access token or deleted account
        if (www.responseCode == 401 && www.downloadHandler.text.Contains("Access token expired"))
        {
            Debug.Log("🔄 Access token expired. Logging out user...");
            ExecuteForceLogout();
            return true;
        }
        
        if (www.responseCode == 403 && www.downloadHandler.text.Contains("Your account is deleted"))
        {
            Debug.Log("⛔ Account Deleted (403). Logging out user...");
            ExecuteForceLogout();
            return true;
        }

        // Both the status code and the body text have to match; for example, a 401 with any other
        // message returns false and is left for the caller to handle. True means
        // ExecuteForceLogout has already started reloading the scene.
        return false;
    }

    public void ExecuteForceLogout()
    {
        Debug.Log("🧹 Cleaning up Session States...");
        // Runs the cleanup in order: drop the socket, clear the session, stop sounds, reset time
        // scale, then load Dash. Time.timeScale is global and survives scene loads, so a paused
        // game would otherwise stay frozen.
        DisconnectGlobalSocket();
        ClearLoginData();
        if (SoundManager.instance != null) SoundManager.instance.StopAllSounds();
        Time.timeScale = 1f;
        SceneManager.LoadScene("Dash");
    }

    // ---------------- GLOBAL SOCKET FOR ROOM TRACKING -----------------
    public async void ConnectGlobalSocket()
    {
        Debug.Log("🔄 Attempting to Connect Global Socket...");
        // Needs the token stored by SaveLoginData; with none, no socket is made.
        if (string.IsNullOrEmpty(loginData?.token))
        {
            Debug.LogWarning("❌ No token found, cannot connect global socket.");
            return;
        }

        // An already connected socket is reused, so calling this again after login does not open a
        // second connection.
        if (globalSocket != null && globalSocket.Connected)
        {
            Debug.Log("✅ Global Socket is already connected.");
            return;
        }

        try
        {
            // URL must be an absolute URI; if it is not, the Uri constructor throws and the catch
            // below logs the failure.
            Uri uri = new Uri(URL);
            Debug.Log($"🔗 Connecting Global Socket to URI: {uri}...");

            // Only the WebSocket transport is used, and the token is sent in the handshake's auth
            // data. On a dropped connection the client retries up to 9999 times, 2000 ms apart.
            globalSocket = new SocketIOUnity(uri, new SocketIOOptions
            {
                Transport = SocketIOClient.Transport.TransportProtocol.WebSocket,
                Auth = new Dictionary<string, object>
                {
                    { "token", loginData.token }
                },
                Reconnection = true,
                ReconnectionAttempts = 9999,
                ReconnectionDelay = 2000,
            });

            // The Newtonsoft serializer is what GetValue<ForceLogoutData> uses to map the event
            // payload.
            globalSocket.JsonSerializer = new SocketIOClient.Newtonsoft.Json.NewtonsoftJsonSerializer();

            globalSocket.OnConnected += (sender, e) =>
            {
                Debug.Log("🌐 Global Socket Connected Successfully!");
            };

            globalSocket.OnDisconnected += (sender, e) =>
            {
                Debug.Log("🌐 Global Socket Disconnected: " + e);
            };

            // This handler runs on a socket thread, so it only parses here and queues the UI work
            // for Update.
            globalSocket.On("device-forceLogout", response =>
            {
                Debug.Log($"🔔 Received device-forceLogout socket event: {response.ToString()}");
                try
                {
                    var data = response.GetValue<ForceLogoutData>();
                    Debug.Log($"🔍 Parsed forceLogout value: {data.forceLogout}");

                    // Events whose forceLogout is false are logged and otherwise ignored.
                    if (data.forceLogout)
                    {
                        mainThreadActions.Enqueue(() =>
                        {
                            Debug.LogWarning($"⛔ Logged in from a new device! {data.message}");
                            // With a prefab, the popup is parented to the persistent GS and given
                            // a ForceLogoutUIManager that receives the message; without one, a
                            // toast shows the message and logout happens at once.
                            if (forceLogoutPopupPrefab != null)
                            {
                                Debug.Log("✅ Instantiating popup Prefab...");
                                GameObject popupObj = Instantiate(forceLogoutPopupPrefab, transform);
                                popupObj.SetActive(true);
                                var uiManager = popupObj.AddComponent<ForceLogoutUIManager>();
                                uiManager.Init(data.message);
                            }
                            else
                            {
                                Debug.LogWarning("❌ forceLogoutPopupPrefab is NULL. Commencing instant logout fallback!");
                                Toast.Show(data.message, 3f);
                                ExecuteForceLogout();
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    // A payload that fails to parse is logged and dropped; the socket stays
                    // connected.
                    Debug.LogError("Error parsing device-forceLogout: " + e);
                }
            });

            // Because the method is async void, a failed connect cannot reach the caller and is
            // caught here instead.
            await globalSocket.ConnectAsync();
        }
        catch (Exception ex)
        {
            Debug.LogError("Global socket connection failed: " + ex.Message);
        }
    }

    /// <summary>
    /// async void: callers do not wait, so the field is cleared before the await and a socket that
    /// a new login connects meanwhile is kept; exceptions are caught here because they cannot reach
    /// the caller.
    /// </summary>
    public async void DisconnectGlobalSocket()
    {
        try
        {
            SocketIOUnity socket = globalSocket;
            if (socket != null)
            {
                globalSocket = null;
                // DisconnectAsync is awaited only on a live connection; the socket is disposed in
                // either case.
                if (socket.Connected)
                {
                    await socket.DisconnectAsync();
                }
                socket.Dispose();
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Global disconnect error: " + e.Message);
        }
    }

    private void OnDestroy()
    {
        DisconnectGlobalSocket();
    }

    /// <summary>
    /// At shutdown both OnDestroy and this method may run; the second call finds globalSocket
    /// already null and does nothing.
    /// </summary>
    private void OnApplicationQuit()
    {
        DisconnectGlobalSocket();
    }
}
