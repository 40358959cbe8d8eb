// Stand-in for the EasyUI toast: a "Toast" object with a Text holding the message stays on the
// screen (across scene loads) for the given seconds, then is removed; the message is logged.
using UnityEngine;
using UnityEngine.UI;

namespace EasyUI.Toast
{
    public static class Toast
    {
        public static void Show(string text, float seconds)
        {
            Debug.Log("[toast] " + text);
            var toast = new GameObject("Toast");
            toast.AddComponent<Text>().text = text;
            Object.DontDestroyOnLoad(toast);
            Object.Destroy(toast, seconds);
        }
    }
}
