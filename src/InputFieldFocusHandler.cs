/*
 * Listens for select and deselect events on its object through the EventSystem interfaces, and
 * holds a popup panel and text set in the Inspector. Its handlers take no action.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputFieldFocusHandler : MonoBehaviour, ISelectHandler, IDeselectHandler
{
    private InputField inputField;
    public GameObject popupPanel; // Reference to the popup panel
    public Text popupText;        // Reference to the popup text
    void Awake()
    {

    }
    void Start()
    {

    }

    public void OnSelect(BaseEventData eventData)
    {
    }

    public void OnDeselect(BaseEventData eventData)
    {
    }

    private void OnInputChanged(string newText)
    {
    }
}
