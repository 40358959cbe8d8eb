// The host's part of the scene files: creates in code the objects each scene holds, named after
// the fields that point at them, with their references set. Missing art is a blank Sprite or
// AudioClip. GS's URL comes from the setting GAME_SERVER_URL.
using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Scenes
{
    public static void Register()
    {
        Player.Register("Splash", BuildSplash);
        Player.Register("Dash", BuildDash);
        Player.Register("FunTarget", BuildFunTarget);
        Player.Register("DropdownSample", BuildDropdownSample);
    }

    static void BuildSplash()
    {
        GS gs = Add<GS>(null, "GS", false);
        gs.URL = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://127.0.0.1:3000/";
        Transform prefabs = Add<Transform>(gs.transform, "Prefabs");
        prefabs.gameObject.SetActive(false);
        gs.quitPopup = Add<QuitPopup>(prefabs, "QuitPopup");
        gs.InternetAlertPopup = Add<InternetAlertManager>(prefabs, "InternetAlertPopup").gameObject;
        gs.timeoutPopupPrefab = Add<TimeoutPopup>(prefabs, "TimeoutPopup").gameObject;
        gs.forceLogoutPopupPrefab = Add<Transform>(prefabs, "ForceLogoutPopup").gameObject;
        Add<Text>(gs.forceLogoutPopupPrefab.transform, "TimeInfoText (Legacy) (1)");
        Add<SoundManager>(gs.transform, "SoundManager");
        Add<SplashManager>(null, "SplashManager");
    }

    static void BuildDash()
    {
        Transform canvas = Add<Canvas>(null, "Canvas").transform;
        DashManager dash = Add<DashManager>(canvas, "DashManager", false);
        LoginManager login = Add<LoginManager>(canvas, "LoginPage", false);
        RegistrationManager registration = Add<RegistrationManager>(canvas, "RegistrationPage", false);
        dash.loginPage = login.gameObject;
        dash.registrationPage = login.Registration_Page = registration.gameObject;
        dash.loaddingPage = Add<LoadingManager>(canvas, "LoadingPage").gameObject;
        login.dashManager = registration.dashManager = dash;
        Fill(dash);
        Fill(login);
        Fill(registration);
        registration.gameObject.SetActive(false);
        dash.loaddingPage.SetActive(false);
    }

    static void BuildFunTarget()
    {
        Transform canvas = Add<Canvas>(null, "Canvas").transform;
        Add<Manager>(canvas, "Manager");
        Add<FunTargetApiManager>(canvas, "FunTargetApiManager");
        Add<FunTargetUIManager>(canvas, "FunTargetUIManager").loadingPage.SetActive(false);
        FunTargetBetManager bets = Add<FunTargetBetManager>(canvas, "FunTargetBetManager");
        Transform numbers = Add<Transform>(bets.transform, "numberButtons");
        bets.numberButtons = Enumerable.Range(0, 10).Select(i => Add<Button>(numbers, i.ToString())).ToArray();
    }

    static void BuildDropdownSample()
    {
        Transform canvas = Add<Canvas>(null, "Canvas").transform;
        DropdownSample sample = Add<DropdownSample>(canvas, "DropdownSample");
        sample.transform.Cast<Transform>().First(t => t.name == "dropdownWithPlaceholder").GetComponent<TMP_Dropdown>().value = -1;
        Add<Button>(canvas, "Button").onClick.AddListener(sample.OnButtonClick);
    }

    /// <summary>A new object under parent (a root for null) holding a T; with fill, its empty
    /// object fields are filled as Fill does.</summary>
    static T Add<T>(Transform parent, string name, bool fill = true) where T : Component, new()
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        T component = typeof(T) == typeof(Transform) ? (T)(Component)go.transform : go.AddComponent<T>();
        if (fill) Fill(component);
        return component;
    }

    /// <summary>Each empty public or [SerializeField] field of an engine type gets a child object
    /// named after it (blank art for Sprite and AudioClip). A RectTransform field named XTransform
    /// takes the transform of the child X, so a button and its transform are one object.</summary>
    static void Fill(Component component)
    {
        var fields = component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && typeof(Object).IsAssignableFrom(f.FieldType))
            .OrderBy(f => f.FieldType == typeof(RectTransform));
        foreach (FieldInfo f in fields.Where(f => f.GetValue(component) is null))
        {
            Type type = f.FieldType;
            string childName = type == typeof(RectTransform) && f.Name.EndsWith("Transform") ? f.Name[..^9] : f.Name;
            Transform child = component.transform.Cast<Transform>().FirstOrDefault(t => t.name == childName)
                ?? (type == typeof(Sprite) || type == typeof(AudioClip) ? null : Add<Transform>(component.transform, childName));
            object value = type == typeof(GameObject) ? child.gameObject
                : typeof(Transform).IsAssignableFrom(type) ? child
                : child != null ? typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(child.gameObject, null)
                : Activator.CreateInstance(type);
            if (value is Object art && child == null) art.name = f.Name;
            f.SetValue(component, value);
        }
    }
}
