/*
 * A splash screen that, once the internet is reachable, fills a loading bar over a one-second wait
 * and then loads the Dash scene. When offline, it spawns the internet alert and starts the wait
 * from the alert's reconnect callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class SplashManager : MonoBehaviour
{
    public Slider loadingBar;
    void Start()
    {
        if (GS.instance.IsInternetAvailable())
        {
            StartCoroutine(LoadAfterRandomTime());
        }
        else
        {
            GameObject popupClone = Instantiate(GS.instance.InternetAlertPopup, transform);

            InternetAlertManager alert =
            popupClone.GetComponent<InternetAlertManager>();
            alert.OnReconnectSuccess = () =>
            {
                StartCoroutine(LoadAfterRandomTime());
            };
        }
    }

    IEnumerator LoadAfterRandomTime()
    {
        float waitTime = Random.Range(5f, 10f);
        // The random 5-10 s value is overwritten here, so the wait is always 1 s.
        waitTime = 1;
        float timer = 0f;

        while (timer < waitTime)
        {
            timer += Time.deltaTime;

            if (loadingBar != null)
            {
                loadingBar.value = timer / waitTime;
            }

            yield return null;
        }
        SceneManager.LoadScene("Dash");
    }
}
