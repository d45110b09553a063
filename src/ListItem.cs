/*
 * Base for list rows: lazily finds the UIButton that RequireComponent guarantees on this
 * GameObject and exposes its text element.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

[RequireComponent(typeof(UIButton))]
public class ListItem : MonoBehaviour
{
    private UIButton uiButton_;
    public UIButton uiButton
    {
        get { return uiButton_ ?? (uiButton_ = GetComponent<UIButton>()); }
    }

    public Action<ListItem> onLoadValue;

    public Text textElement
    {
        get { return uiButton.textElement; }
    }
}
