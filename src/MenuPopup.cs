/*
 * Hover tooltip for a UI element. On Start it adds pointer-enter and pointer-exit entries to the
 * required EventTrigger, and these ask the shared PopupManager to show or hide this component. The
 * text shown is popupText as the first line plus moreLines, set translated or untranslated through
 * the SetPopupText overloads. originalText and originalmoreLines keep the source strings that the
 * text is rebuilt from. Disabling the component hides its popup if it is the one currently shown.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Brinetor;

[RequireComponent(typeof(EventTrigger))]
public class MenuPopup : MonoBehaviour
{
    public string popupText;
    public string originalText;
    public string[] moreLines;
    public string[] originalmoreLines;

    private EventTrigger eventTrigger;
    private GameObject popupPanel;

    private Text text;
    private RectTransform rectTransform;

    public void SetPopupText(string value)
    {
        string tmp = Localize.Translate(value);

        // This overload leaves moreLines unchanged, while the untranslated single-string overload
        // clears them.
        if (tmp == popupText)
            return;
        
        popupText = tmp;
    }
    public void SetPopupTextDontTranslate(string value)
    {
        if (value == popupText)
            return;

        popupText = value;
        // Clearing the extra lines keeps a single-line popup from showing lines left over from an
        // earlier multi-line call.
        moreLines = new string[0];
    }

    /// <summary>
    /// The first string becomes popupText and the rest become moreLines, so ["A","B","C"] gives
    /// popupText "A" and moreLines ["B","C"], all translated. An empty array fails at tmp[0].
    /// </summary>
    public void SetPopupText(string[] values)
    {
        string[] tmp = new string[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            tmp[i] = Localize.Translate(values[i]);
        }
        popupText = tmp[0];

        moreLines = new string[tmp.Length - 1];
        for (int i = 1; i < tmp.Length; i++)
        {
            moreLines[i - 1] = tmp[i];
        }
    }
    public void SetPopupTextDontTranslate(string[] values)
    {
        string[] tmp = new string[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            tmp[i] = values[i];

        }
        popupText = tmp[0];

        moreLines = new string[tmp.Length - 1];
        for (int i = 1; i < tmp.Length; i++)
        {
            moreLines[i - 1] = tmp[i];
        }
    }

    void Start()
    {
        StartUp();

        // PopupManager.LanguageChanged reads originalmoreLines at each index of moreLines, so the
        // two arrays need matching lengths.
        if(moreLines.Length != originalmoreLines.Length)
        {
            Debug.LogWarning("Multiline popup more lines mismatch! " + Utils.GetFullPath(gameObject));
        }
    }

    void StartUp()
    {
        eventTrigger = GetComponent<EventTrigger>();

        // Create new entry
        if (eventTrigger != null)
        {
            EventTrigger.Entry entry = new EventTrigger.Entry();

            entry.eventID = EventTriggerType.PointerEnter;
            entry.callback.AddListener((eventData) =>
            {
                EnterUI();
            });
            eventTrigger.triggers.Add(entry);

            EventTrigger.Entry entry2 = new EventTrigger.Entry();

            entry2.eventID = EventTriggerType.PointerExit;
            entry2.callback.AddListener((eventData) =>
            {
                ExitUI();
            });
            eventTrigger.triggers.Add(entry2);
        }

        // The single-string overload translates only the first line; moreLines keep their
        // serialized contents until a language change.
        SetPopupText(originalText);
    }

    public void EnterUI()
    {
        PopupManager.instance.Show(this);
    }

    public void ExitUI()
    {
        PopupManager.instance.Hide(this);
    }

    public void HidePopup()
    {
        PopupManager.instance.Hide(this);
    }

    /// <summary>
    /// PopupManager.instance is assigned only in PopupManager.Start, so it can still be null here.
    /// </summary>
    void OnDisable()
    {
        if (PopupManager.instance != null)
            PopupManager.instance.Hide(this);
    }
}
