/*
 * Shows a five-second force-logout countdown. Init looks up a text element by a fixed object name
 * anywhere under this object. A coroutine then updates it every second, calls
 * GS.instance.ExecuteForceLogout and destroys this object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ForceLogoutUIManager : MonoBehaviour
{
    private Text timeInfoText;

    public void Init(string message)
    {
        Debug.Log("🟢 ForceLogoutUIManager Init started.");

        try
        {
            timeInfoText = FindTextRecursive(transform, "TimeInfoText (Legacy) (1)");
            if (timeInfoText == null) Debug.LogWarning("⚠ TimeInfoText not found!");
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error mapping UI Texts: " + e);
        }

        Debug.Log("⏳ Starting 5sec logout countdown...");
        StartCoroutine(LogoutCountdown());
    }

    /// <summary>
    /// Depth-first search that checks each node before its children and returns the first hit. If a
    /// matching name has no Text component, the search returns null for it and carries on with the
    /// siblings.
    /// </summary>
    private Text FindTextRecursive(Transform parent, string targetName)
    {
        if (parent.name == targetName)
            return parent.GetComponent<Text>();

        foreach (Transform child in parent)
        {
            Text found = FindTextRecursive(child, targetName);
            if (found != null) return found;
        }

        return null;
    }
    
    private IEnumerator LogoutCountdown()
    {
        // Shows 5, 4, 3, 2, 1 with a one-second wait after each, so logout fires about five
        // seconds after Init. A missing text element only skips the display.
        for (int i = 5; i > 0; i--)
        {
            if (timeInfoText != null)
                timeInfoText.text = "LOG OUT IN " + i + "...";
            
            Debug.Log("⏳ Tick: " + i);
            yield return new WaitForSeconds(1);
        }

        Debug.Log("☢\uFE0F 5 Seconds passed. Firing native GS log out.");
        GS.instance.ExecuteForceLogout();
        
        Destroy(this.gameObject);
    }
}
