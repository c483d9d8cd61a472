/*
 * Extends the UI Button so that selecting it, by pointer or by navigation, shows a background
 * image, can recolor its text and fires OnBtnSelected, while deselecting reverses those changes.
 * Pointer enter calls Select, pointer exit calls OnDeselect unless m_IsNotPointerExit is set, and
 * a click both selects the button and raises ClickOnFocus. ClickOnFocus listeners run only while
 * m_IsOnSelect is true, a flag that Select sets and OnDeselect clears.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

[System.Serializable]
public class ButtonCustom : Button
{
    //===========================================
    //Public
    //===========================================
    [SerializeField] public Image m_SelectBG;
    [SerializeField] public bool m_IsActiveOnHover;

    /// <summary>
    /// Text Content
    /// </summary>
    [Header("Text Content")]
    [SerializeField] Text m_TextContent;
    [SerializeField] bool m_IsChangeColorOnSeLect;
    /// <summary>
    /// Captured from m_TextContent in Start, so OnDeselect can put back the color the text had
    /// before any selection.
    /// </summary>
    Color m_TextColorNormal;
    [SerializeField] Color m_TextColorOnSelect;

    [SerializeField] bool m_IsChangeFontOnSeLect;
    [SerializeField] TMP_FontAsset m_TextFontNormal;
    [SerializeField] TMP_FontAsset m_TextFontOnSelect;

    [SerializeField] private bool m_IsNotPointerExit = false;

    [SerializeField] public bool m_IsSkipChild = false;

    //===========================================
    //Private
    //===========================================

    private event UnityAction m_ClickOnFocus;
    /// <summary>
    /// True from Select until OnDeselect; OnClickOnFocus checks it before notifying listeners.
    /// </summary>
    private bool m_IsOnSelect;

    // flag for check button select by key or keyboard
    public bool isSelect = false;

    public UnityEvent OnBtnSelected;

    //===========================================
    //Public
    //===========================================

    protected override void Start()
    {
        // With no text assigned, this is skipped and m_TextColorNormal keeps its default value.
        if (m_TextContent != null)
        {
            m_TextColorNormal = m_TextContent.color;
        }
    }

    public override void Select()
    {
        // A non-interactable button ignores selection entirely, so no event fires and no visuals
        // change.
        if (!interactable)
        {
            return;
        }
        base.Select();
        isSelect = true;

        // if event OnBtnSelected had value then call it
        if (OnBtnSelected != null)
        {
            OnBtnSelected.Invoke();
        }

        m_SelectBG?.gameObject.SetActive(true);

        //Change Text Color
        ChangeTextColor(m_TextColorOnSelect);
        //Change Font
        ChangeTextFont(m_TextFontOnSelect);

        m_IsOnSelect = true;

        // With m_IsActiveOnHover set, selecting alone runs the click listeners, and OnPointerEnter
        // selects, so hovering is enough to trigger them.
        if (m_IsActiveOnHover)
        {
            onClick.Invoke();
        }
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        isSelect = false;
        m_IsOnSelect = false;
        m_SelectBG?.gameObject.SetActive(false);

        //Change Color
        ChangeTextColor(m_TextColorNormal);
        //Change Font
        ChangeTextFont(m_TextFontNormal);
    }

    /// <summary>
    /// Runs the click listeners, then the ClickOnFocus listeners, which only fire if the button is
    /// currently selected.
    /// </summary>
    public void EventRise()
    {
        onClick.Invoke();
        OnClickOnFocus();
    }

    //---------------------------------------
    //Private
    //---------------------------------------
    void ChangeTextFont(TMP_FontAsset font)
    {
        if (!m_IsChangeFontOnSeLect)
        {
            return;
        }
    }

    public void ResetFocus()
    {
        m_SelectBG?.gameObject.SetActive(false);
    }


    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        // Base hover handling runs first; selection on hover happens only for an active,
        // interactable button.
        if (!IsActive() || !IsInteractable()) return;
        Select();
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
        // Selecting before OnClickOnFocus sets m_IsOnSelect, so a click on an unselected,
        // interactable button still reaches ClickOnFocus listeners.
        Select();
        OnClickOnFocus();
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        // When set, the pointer leaving keeps the button selected and even the base exit handling
        // is skipped.
        if (m_IsNotPointerExit) return;
        base.OnPointerExit(eventData);
        if (!IsActive() || !IsInteractable()) return;
        OnDeselect(eventData);
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        base.OnSubmit(eventData);
    }



    void ChangeTextColor(Color p_Color)
    {
        if (!m_IsChangeColorOnSeLect)
        {
            return;
        }

        m_TextContent.color = p_Color;
    }

    public event UnityAction ClickOnFocus
    {
        // The accessors forward to the private event, so outside code can subscribe but cannot
        // raise it.
        add { m_ClickOnFocus += value; }
        remove { m_ClickOnFocus -= value; }
    }

    public void OnClickOnFocus()
    {
        // Needs both a listener and the selected state; otherwise the call does nothing.
        if (m_ClickOnFocus != null && m_IsOnSelect)
        {
            m_ClickOnFocus();
        }
    }
}
