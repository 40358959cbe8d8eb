// Stand-in for Unity's UI (UnityEngine.UI, .Events, .EventSystems) and TextMeshPro: the members
// src/ calls, holding their values; the host reads them to show the screen and clicks buttons.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Keeps UI component values as plain fields, with no drawing, layout or input handling.
    /// Nothing calls Button.onClick or checks interactable on its own.
    /// </summary>
    public class Sprite : Object { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (var call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler
    {
        void OnDeselect(BaseEventData eventData);
    }
}

namespace UnityEngine.UI
{
    public class Selectable : Component
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public UnityEvent onClick = new UnityEvent();
    }

    public class Text : Component
    {
        public string text = "";
    }

    public class InputField : Component
    {
        public enum ContentType { Standard, Password }

        public ContentType contentType;
        string value = "", label = "";

        public string text
        {
            get => value;
            set
            {
                this.value = value ?? "";
                ForceLabelUpdate();
            }
        }

        /// <summary>What the field shows: the text, masked with '*' for Password.</summary>
        public string shownText => label;

        public void ForceLabelUpdate() =>
            label = contentType == ContentType.Password ? new string('*', value.Length) : value;
    }

    public class Image : Component
    {
        public Sprite sprite;
    }

    public class Slider : Component
    {
        public float value;
    }

    public class Canvas : Component { }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text = "";
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : UnityEngine.Component
    {
        public int value;
    }
}
