// The start: does Unity's part. Registers the scenes, loads Splash, then runs about 60 frames a
// second while typed commands (read on a background thread) are carried out between frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Each pass runs one frame, sleeps 15 ms, then takes at most one command.
    /// </summary>
    public static void Main()
    {
        Scenes.Register();
        SceneManager.LoadScene("Splash");
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            // ReadLine gives null at the end of input. CompleteAdding then lets the loop below see
            // IsCompleted once the queue is empty, and quit.
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        var clock = Stopwatch.StartNew();
        // Clock time in seconds before which no command is taken. Execute's return sets it, so
        // wait 1.5 at second 10 holds commands until second 11.5 while frames keep running.
        double resume = 0;
        while (!Player.quitting)
        {
            Player.Frame();
            Thread.Sleep(15);
            if (clock.Elapsed.TotalSeconds < resume) continue;
            if (commands.TryTake(out string command))
            {
                // If Execute throws, resume keeps its old value, so the next queued command is
                // taken on the next pass.
                try { resume = clock.Elapsed.TotalSeconds + Execute(command); }
                catch (Exception e) { Console.WriteLine(e.Message); }
            }
            else if (commands.IsCompleted) Application.Quit();
        }
    }

    /// <summary>Carries out one command; gives the seconds to run frames before the next.</summary>
    static double Execute(string command)
    {
        // The line splits into at most three parts, so the third keeps its spaces: type Name hello
        // world gives the text hello world. A blank line leaves one empty word, which matches the
        // empty case.
        string[] words = command.Trim().Split(' ', 3);
        string arg = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "show": Console.Write(Show()); break;
            case "click": Click(arg); break;
            case "type": Type(arg, words.Length > 2 ? words[2] : ""); break;
            case "select": Find(arg).GetComponent<TMP_Dropdown>().value = int.Parse(words[2]); break;
            // Case is ignored, so key escape gives KeyCode.Escape. An unknown name throws, and
            // Main prints the message.
            case "key": Player.Press(Enum.Parse<KeyCode>(arg, true)); break;
            // Invariant culture makes 0.5 mean half a second whatever the machine's settings. This
            // is the only command that returns a delay.
            case "wait": return double.Parse(arg, CultureInfo.InvariantCulture);
            case "offline": Application.internetReachability = NetworkReachability.NotReachable; break;
            case "online": Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork; break;
            case "load": SceneManager.LoadScene(arg); break;
            case "quit": Application.Quit(); break;
            case "": break;
            default: Console.WriteLine("commands: show, click NAME, type NAME TEXT, select NAME N, key KEYCODE, wait SECONDS, offline, online, load SCENE, quit"); break;
        }
        return 0;
    }

    /// <summary>The active object with that name, or with the path A/B (B a child of A); the
    /// last one drawn where several match.</summary>
    public static GameObject Find(string path)
    {
        string[] names = path.Split('/');
        // Active lists objects depth first, parent before children, and LastOrDefault keeps the
        // latest match. The test walks up from the candidate, comparing names from the end of the
        // path. For Canvas/LoginPage, the object must be named LoginPage and its parent Canvas;
        // ancestors above Canvas are not checked.
        GameObject found = Player.Roots.SelectMany(Active).LastOrDefault(go =>
        {
            Transform t = go.transform;
            // A path longer than the object's chain of parents reaches a null parent and fails.
            for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != names[i]) return false;
            return true;
        });
        return found ?? throw new InvalidOperationException("no active object " + path);
    }

    /// <summary>
    /// An object whose own active flag is off yields nothing, so its whole subtree is skipped too.
    /// </summary>
    static IEnumerable<GameObject> Active(GameObject go) =>
        go.activeSelf ? new[] { go }.Concat(go.transform.Cast<Transform>().SelectMany(t => Active(t.gameObject))) : new GameObject[0];

    /// <summary>Clicks the object's Button as a tap does: nothing when it is not interactable.</summary>
    public static void Click(string path)
    {
        Button button = Find(path).GetComponent<Button>();
        if (button.interactable) button.onClick.Invoke();
    }

    public static void Type(string path, string text) => Find(path).GetComponent<InputField>().text = text;

    /// <summary>The scene, the screen mode, then every active object, indented, with what it shows.</summary>
    public static string Show()
    {
        var screen = new StringBuilder($"scene {Player.scene}, screen {Screen.width}x{Screen.height} {Screen.fullScreenMode}\n");
        // Roots whose names start with [ are left out, such as the [DOTween] object that the tween
        // runner adds.
        foreach (GameObject root in Player.Roots.Where(r => !r.name.StartsWith("["))) Describe(root, 0, screen);
        return screen.ToString();
    }

    static void Describe(GameObject go, int depth, StringBuilder screen)
    {
        if (!go.activeSelf) return;
        screen.Append(new string(' ', depth * 2)).Append(go.name);
        // An active object with x scale 0 is marked, since it is in the tree yet drawn with no
        // width.
        if (go.transform.localScale.x == 0) screen.Append(" (scaled to 0)");
        if (go.GetComponent<Text>() is Text text) screen.Append(": \"" + text.text + "\"");
        if (go.GetComponent<TMP_Text>() is TMP_Text tmp) screen.Append(": \"" + tmp.text + "\"");
        if (go.GetComponent<InputField>() is InputField input) screen.Append(": [" + input.shownText + "]");
        if (go.GetComponent<Button>() is Button button) screen.Append(button.interactable ? " [button]" : " [button, disabled]");
        // Two decimals in invariant culture, so 0.5 shows as value 0.50.
        if (go.GetComponent<Slider>() is Slider slider) screen.Append(" value " + slider.value.ToString("0.00", CultureInfo.InvariantCulture));
        if (go.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown) screen.Append(" value " + dropdown.value);
        if (go.GetComponent<Image>()?.sprite is Sprite sprite) screen.Append(" sprite " + sprite.name);
        screen.Append('\n');
        foreach (Transform child in go.transform) Describe(child.gameObject, depth + 1, screen);
    }
}
