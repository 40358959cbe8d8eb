/*
 * Holds serializable shapes for JsonUtility plus a manager for the game's server requests. Bids
 * are renumbered and posted; on success they are copied into FunTargetBetManager's submitted list
 * and the profile is refreshed. A claim posts first, then refreshes both the coins and the pending
 * winnings. Every URL adds GS.instance.URLEndPoint to GS.instance.URL except the profile one. All
 * coroutines share FunTargetUIManager's loading overlay and take button, which the profile and
 * winning-balance requests re-enable when they finish.
 */
using System.Collections;
using System.Collections.Generic;
using EasyUI.Toast;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;

[System.Serializable]
public class WinningBalanceData
{
    public int coins;
    public int pendingWinningCoins;
    public int totalBalance;
}

[System.Serializable]
public class WinningBalanceResponse
{
    public bool success;
    public string message;
    public WinningBalanceData data;
}

[System.Serializable]
public class BetListWrapper
{
    public List<BetData> bids;
}

[System.Serializable]
public class BetData
{
    /// <summary>
    /// These field names become the JSON keys written for each entry in the bids array.
    /// </summary>
    public int bidNumber = -1;
    public int amount = 0;
}

public class FunTargetApiManager : MonoBehaviour
{
    public static FunTargetApiManager instance;
    private void Awake()
    {
        instance = this;
    }

    // =====================================================
    // BID PLACEMENT API
    // =====================================================
    public void CallPlaceBid(List<BetData> bets)
    {
        // An empty list sends nothing and leaves the UI unchanged.
        if (bets.Count > 0)
        {
            string token = GS.instance.loginData.token;
            StartCoroutine(PlaceBidAPI(token, bets));
        }
    }
    
    IEnumerator PlaceBidAPI(string token, List<BetData> bets)
    {
        if (!GS.instance.IsInternetAvailable())
        {
            Instantiate(GS.instance.InternetAlertPopup, this.transform);
            yield break;
        }

        FunTargetUIManager.instance.ShowLoading(true);

        string URL = GS.instance.URL + GS.instance.URLEndPoint + "api/bid";

        BetListWrapper betList = new BetListWrapper();
        List<BetData> transformedBets = new List<BetData>();
        
        foreach (BetData bet in bets)
        {
            // Numbers go up by one, and 9 wraps to 0: bet 0 is sent as 1, bet 4 as 5, bet 9 as 0.
            // New objects are sent, so the caller's list keeps its own numbers.
            int mappedNumber = (bet.bidNumber == 9) ? 0 : (bet.bidNumber + 1);
            transformedBets.Add(new BetData
            {
                bidNumber = mappedNumber,
                amount = bet.amount
            });
        }
        
        betList.bids = transformedBets;

        string jsonBody = JsonUtility.ToJson(betList);
        Debug.Log("📤 Sending JSON → " + jsonBody);

        byte[] bytes = Encoding.UTF8.GetBytes(jsonBody);

        using UnityWebRequest www = new UnityWebRequest(URL, "POST");
        www.uploadHandler = new UploadHandlerRaw(bytes);
        www.downloadHandler = new DownloadHandlerBuffer();

        www.SetRequestHeader("Content-Type", "application/json");
        www.SetRequestHeader("Authorization", "Bearer " + token);

        yield return www.SendWebRequest();

        // After a successful bid the loading overlay stays on until the profile refresh started
        // below hides it.
        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✔ BID SUCCESS → " + www.downloadHandler.text);
            
            // Extract and show the server's success message in a toast
            string responseText = www.downloadHandler.text;
            string msgKey = "\"message\":\"";
            // Finds the message by text search: for {"success":true,"message":"Bid placed"} the
            // start lands just after message":" and the end at the next quote, giving Bid placed.
            int msgStart = responseText.IndexOf(msgKey) + msgKey.Length;
            int msgEnd = responseText.IndexOf("\"", msgStart);
            string successMsg = responseText.Substring(msgStart, msgEnd - msgStart);
            Toast.Show(successMsg, 1.5f); // Uses the EasyUI Toast

            FunTargetBetManager.instance.ManageBetButtons(false);
            
            // Submitted bets are stored with the caller's unshifted numbers. The pending bets are
            // then cleared and betting is locked.
            FunTargetBetManager.instance.submittedBetData = new List<BetData>();
            foreach(var bet in bets)
            {
                FunTargetBetManager.instance.submittedBetData.Add(new BetData { bidNumber = bet.bidNumber, amount = bet.amount });
            }
            
            FunTargetBetManager.instance.betData.Clear();
            FunTargetBetManager.instance.isCanBet = false;

            // Fetch profile to immediately update balance
            StartCoroutine(GetProfileAPI(token));
        }
        else
        {
            Debug.LogError("❌ BID FAILED → " + www.error);
            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);
            
            if (GS.instance.CheckSessionExpired(www)) { FunTargetUIManager.instance.ShowLoading(false); yield break; }
            
            string errorText = www.downloadHandler.text;

            // Server explicitly rejected the bid
            if (www.responseCode == 400)
            {
                // For a 400, the message comes out empty if the key or the closing quote is
                // missing. A message containing insufficient, coin or balance resets all bet
                // buttons with a fixed toast; any other message is shown as is.
                string parsedMessage = "";
                int mStart = errorText.IndexOf("\"message\":\"");
                if (mStart != -1)
                {
                    mStart += "\"message\":\"".Length;
                    int mEnd = errorText.IndexOf("\"", mStart);
                    if (mEnd != -1) parsedMessage = errorText.Substring(mStart, mEnd - mStart);
                }
                
                Debug.Log("⚠️ SERVER ERROR (400) → " + parsedMessage);

                
                if (parsedMessage.Contains("insufficient") || parsedMessage.Contains("coin") || parsedMessage.Contains("balance"))
                {
                    FunTargetBetManager.instance.ResetAllBetButtons();
                    Toast.Show("Insufficient coins! Bet has been reset.", 2.0f);
                }
                else
                {
                    Toast.Show(parsedMessage, 2.0f);
                }
            }
            else
            {
                // Any failure other than a 400 resets the bet buttons without a toast.
                FunTargetBetManager.instance.ResetAllBetButtons();
            }

            FunTargetUIManager.instance.ShowLoading(false);
        }
    }

    // =====================================================
    // CLAIM WINNINGS API
    // =====================================================
    public void CallClaimWinnings()
    {
        StartCoroutine(ClaimWinningsAPI(GS.instance.loginData.token));
    }

    /// <summary>
    /// Disables the take button while the claim runs. After a success, the two follow-up requests
    /// restore it and hide the loading overlay; after a failure, this method restores them itself.
    /// </summary>
    IEnumerator ClaimWinningsAPI(string token)
    {
        if (!GS.instance.IsInternetAvailable())
        {
            Instantiate(GS.instance.InternetAlertPopup, this.transform);
            yield break;
        }

        FunTargetUIManager.instance.ShowLoading(true);
        FunTargetUIManager.instance.takeButton.interactable = false;

        if (string.IsNullOrEmpty(token))
        {
            Debug.LogError("❌ No token found!");
            yield break;
        }

        string URL = GS.instance.URL + GS.instance.URLEndPoint + "api/users/claim-winnings";
        using UnityWebRequest www = UnityWebRequest.PostWwwForm(URL, "");
        www.SetRequestHeader("Authorization", "Bearer " + token);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✔ CLAIM SUCCESS → " + www.downloadHandler.text);
            
            // Fetch the updated wallet balance first
            StartCoroutine(GetProfileAPI(token));
            
            // Then fetch the pending winning balance to clear it
            CallWinningBalanceAPI();
        }
        else
        {
            Debug.LogError("❌ CLAIM FAILED → " + www.error);
            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);
            
            if (GS.instance.CheckSessionExpired(www)) { FunTargetUIManager.instance.ShowLoading(false); yield break; }
            
            FunTargetUIManager.instance.takeButton.interactable = true;
            FunTargetUIManager.instance.ShowLoading(false);
        }
    }
    
    public void CallGetProfile()
    {
        StartCoroutine(GetProfileAPI(GS.instance.loginData.token));
    }

    /// <summary>
    /// Uses GS.instance.URL without URLEndPoint, so the profile comes from the same route whichever
    /// game is active.
    /// </summary>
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
            Debug.Log("✔ PROFILE SUCCESS → " + www.downloadHandler.text);
            ProfileResponse res = JsonUtility.FromJson<ProfileResponse>(www.downloadHandler.text);
            FunTargetUIManager.instance.UpdateTotalCoins(res.data.user.coins);
        }
        else
        {
            Debug.LogError("❌ PROFILE FAILED → " + www.error);
            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);
            
            // On session expiry it returns before re-enabling the take button or hiding the
            // loading overlay.
            if (GS.instance.CheckSessionExpired(www)) { yield break; }
        }

        FunTargetUIManager.instance.takeButton.interactable = true;
        FunTargetUIManager.instance.ShowLoading(false);
    }

    public void CallWinningBalanceAPI()
    {
        StartCoroutine(GetWinningBalanceAPI(GS.instance.loginData.token));
    }

    IEnumerator GetWinningBalanceAPI(string token)
    {
        if (!GS.instance.IsInternetAvailable())
        {
            Instantiate(GS.instance.InternetAlertPopup, this.transform);
            yield break;
        }

        string URL = GS.instance.URL + GS.instance.URLEndPoint + "api/users/winning-balance";

        using UnityWebRequest www = UnityWebRequest.Get(URL);
        www.SetRequestHeader("Authorization", "Bearer " + token);

        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("✔ WINNING BALANCE SUCCESS → " + www.downloadHandler.text);
            WinningBalanceResponse res = JsonUtility.FromJson<WinningBalanceResponse>(www.downloadHandler.text);
            // Only pendingWinningCoins is shown from the reply.
            FunTargetUIManager.instance.UpdateWinningCoins(res.data.pendingWinningCoins);
        }
        else
        {
            Debug.LogError("❌ WINNING BALANCE FAILED → " + www.error);
            Debug.LogError("SERVER RESPONSE → " + www.downloadHandler.text);
            
            if (GS.instance.CheckSessionExpired(www)) { FunTargetUIManager.instance.ShowLoading(false); yield break; }
        }

        FunTargetUIManager.instance.takeButton.interactable = true;
        FunTargetUIManager.instance.ShowLoading(false);
    }
}
