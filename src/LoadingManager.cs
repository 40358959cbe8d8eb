using UnityEngine;
using TMPro;
using System.Collections;

public class LoadingManager : MonoBehaviour
{
    public static LoadingManager instance;

    public TMP_Text loadingText;
    private bool loading = false;

    void Awake()
    {
        // The last enabled instance becomes the shared one; there is no duplicate check.
        instance = this;
        loadingText.gameObject.SetActive(false);

    }
    void OnEnable()
    {
        ShowLoading();
    }

    void OnDisable()
    {
        HideLoading();
    }

    public void ShowLoading()
    {
        // Stops a second dot coroutine from starting while one is already running.
        if (loading) return;
        loading = true;
        loadingText.gameObject.SetActive(true);
        StartCoroutine(AnimateDots());
    }

    public void HideLoading()
    {
        // The dot loop is stopped here, not left to see the cleared flag 0.4 s later, so a quick
        // ShowLoading does not run a second loop beside it.
        loading = false;
        StopAllCoroutines();
        loadingText.gameObject.SetActive(false);
    }

    IEnumerator AnimateDots()
    {
        int dotCount = 0;

        while (loading)
        {
            dotCount++;
            // Cycles one to three dots: "Loading.", "Loading..", "Loading...", then back to one.
            if (dotCount > 3) dotCount = 1;
            loadingText.text = "Loading" + new string('.', dotCount);
            yield return new WaitForSeconds(0.4f);
        }
    }
}
