/*
 * One shared tooltip panel that MenuPopup components show and hide through the static instance,
 * which is set in Start. Show joins the popup's lines, places the panel at the mouse and pushes it
 * back inside the screen. Update hides the panel when the mouse leaves the owning popup's rect.
 * LanguageChanged re-translates every MenuPopup under UI.instance, inactive ones included.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Brinetor;

public class PopupManager : MonoBehaviour
{
    public static PopupManager instance;

    public GameObject popupPanel;
    public TextMeshProUGUI textLine;

    public RectTransform rectTransform;

    /// <summary>
    /// This is the popup that currently owns the panel. Hide acts only for this owner, so an exit
    /// from an older popup cannot close a newer one.
    /// </summary>
    public MenuPopup menuPopup = null;

    void Start()
    {
        instance = this;
    }

    void Update()
    {
        if(popupPanel.activeSelf && menuPopup != null)
        {
            RectTransform r = menuPopup.GetComponent<RectTransform>();
            if (r != null)
            {
                // This closes the panel when the rect check fails, even if no pointer-exit event
                // arrives.
                if(!Utils.MouseIsInRect(r))
                {
                    popupPanel.SetActive(false);
                    menuPopup = null;
                }
            }
        }    
    }

    void CheckEdges()
    {
        float lineWidth = textLine.preferredWidth + 20;
        // The height is 27 for the first line plus 20 for each extra line, so two extra lines give
        // 67.
        float lineHeight = 27 + menuPopup.moreLines.Length * 20;

        rectTransform.sizeDelta = new Vector2(lineWidth, lineHeight);

        // With Screen.width 1920, an x of 1850 and a width of 150, the right edge reaches 2000, so
        // x moves to 1770.
        if(rectTransform.position.x + lineWidth > Screen.width)
        {
            rectTransform.position = new Vector3(Screen.width - lineWidth, rectTransform.position.y, 0.0f);
        }
        if (rectTransform.position.y + lineHeight > Screen.height)
        {
            rectTransform.position = new Vector3(rectTransform.position.x, Screen.height - lineHeight, 0.0f);
        }
    }

    public void Show(MenuPopup popup)
    {
        popupPanel.SetActive(true);

        string allText = popup.popupText;
        if(popup.moreLines.Length > 0)
        {
            for(int i = 0; i < popup.moreLines.Length; i++)
            {
                allText = allText + "\n" + popup.moreLines[i];
            }            
        }
        // The text must be set before CheckEdges reads textLine.preferredWidth.
        textLine.text = allText;

        // CheckEdges reads menuPopup.moreLines, so menuPopup must be assigned before that call.
        menuPopup = popup;

        popupPanel.transform.position = Input.mousePosition;
        CheckEdges();
    }

    public void Hide(MenuPopup popup)
    {
        if (menuPopup == popup)
        {
            popupPanel.SetActive(false);
            menuPopup = null;
        }
    }

    public void LanguageChanged()
    {
        MenuPopup[] popups = UI.instance.GetComponentsInChildren<MenuPopup>(true);

        for (int i = 0; i < popups.Length; i++)
        {
            popups[i].SetPopupText(popups[i].originalText);

            for (int j = 0; j < popups[i].moreLines.Length; j++)
            {
                // Each extra line is rebuilt from the untranslated original at the same index.
                popups[i].moreLines[j] = Localize.Translate(popups[i].originalmoreLines[j]);
            }
        }
    }
}
