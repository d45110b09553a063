/*
 * An integer selector row stepped by arrow buttons or the menu's Left and Right actions. It is
 * bounded by min and max unless loopSelection lets CoreUtil.Loop wrap it. Without repeat, each
 * click or button press steps once. With repeat, the arrow onClick events are not subscribed, and
 * Update steps while a pointer or button is held, spaced by repeatInterval. Input is read only
 * while the row is selected and its menu is interactable and visible.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class ListIntToggleItem : ListItem
{
    public int min;
    public int max = 10;
    public int step = 1;
    public bool loopSelection;

    public Text itemText;
    public UIButton leftArrow;
    public UIButton rightArrow;

    public Action<int> onValueChanged;

    /// <summary>
    /// Maps hold time in seconds to the delay before the next step: 0.3 s at the start, falling
    /// linearly to 0.03 s at 3 s, so 0.165 s after 1.5 s.
    /// </summary>
    public AnimationCurve repeatInterval = AnimationCurve.Linear(0, 0.3f, 3, 0.03f);

    public bool repeat;

    private int value_;
    /// <summary>
    /// Setting the value only refreshes the text and does no clamping; SetValue also updates the
    /// arrows and raises onValueChanged.
    /// </summary>
    public int value
    {
        get { return value_; }
        set
        {
            value_ = value;
            UpdateValueText();
        }
    }

    private int down;
    private float repeatTimer;
    private float timer;

    void OnEnable()
    {
        // Removing first keeps repeated enables from subscribing twice.
        uiButton.onSelectedChanged -= UpdateArrows;
        uiButton.onSelectedChanged += UpdateArrows;
        RegisterForArrowEvents(true);
        UpdateArrows(uiButton);
    }

    /// <summary>
    /// Clears hold state so a hold does not carry over into the next enable.
    /// </summary>
    void OnDisable()
    {
        down = 0;
        timer = 0;
        repeatTimer = 0;

        uiButton.onSelectedChanged -= UpdateArrows;
        RegisterForArrowEvents(false);
    }

    void RegisterForArrowEvents(bool register)
    {
        if (!repeat)
        {
            leftArrow.onClick -= OnLeftClick;
            rightArrow.onClick -= OnRightClick;
            if (register)
            {
                leftArrow.onClick += OnLeftClick;
                rightArrow.onClick += OnRightClick;
            }
        }
    }

    void Update()
    {
        if (uiButton.isSelected && uiButton.menu.isInteractable && uiButton.menu.isVisible)
        {
            if (!repeat)
            {   
                int dir = uiButton.menu.input.GetButtonDown(RewiredActions.Left) ? -1 : uiButton.menu.input.GetButtonDown(RewiredActions.Right) ? 1 : 0;
                if (dir == -1)
                {
                    OnLeftClick(null);
                }
                else if (dir == 1)
                {
                    OnRightClick(null);
                }
            }
            else
            {
                int lastDown = down;
                // Pointer presses on the arrows win over the Left and Right actions, and left wins
                // over right.
                down = leftArrow.isPointerDown ? -1 : (rightArrow.isPointerDown ? 1 : 0);
                if (down == 0)
                {
                    down = uiButton.menu.input.GetButton(RewiredActions.Left) ? -1 : uiButton.menu.input.GetButton(RewiredActions.Right) ? 1 : 0;
                }
                
                // A new press or a change of direction restarts hold time and repeat delay, so the
                // first step fires on the same frame.
                if (down != lastDown)
                {
                    timer = 0;
                    repeatTimer = 0;
                }

                if (down != 0)
                {
                    if (down < 0)
                    {
                        OnLeftHold(null, timer);
                    }
                    else
                    {
                        OnRightHold(null, timer);
                    }
                    timer += Time.unscaledDeltaTime;
                }
                else
                {
                    down = 0;
                    timer = 0;
                    repeatTimer = 0;
                }

                if (repeatTimer > 0)
                {
                    repeatTimer -= Time.unscaledDeltaTime;
                    return;
                }
            }
        }
        else
        {
            timer = 0;
            repeatTimer = 0;
        }
    }

    public void UpdateValueText()
    {
        if (null != itemText)
        {
            // getDisplayValue, when set, formats the text; otherwise the number is shown as is.
            itemText.text = getDisplayValue != null ? getDisplayValue.Invoke(this) : value.ToString();
        }
    }

    public void SetValue(int v)
    {
        value = v;
        UpdateArrows(uiButton);
        if (onValueChanged != null)
        {
            onValueChanged(value);
        }
    }

    public void UpdateArrows(UIButton button)
    {
        if (uiButton.isSelected)
        {
            // Arrows show only on the selected row, and each hides at its bound unless the
            // selection loops.
            leftArrow.gameObject.SetActive(loopSelection || value > min);
            rightArrow.gameObject.SetActive(loopSelection || value < max);
        }
        else
        {
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(false);
        }
    }
    
    void OnLeftClick(UIButton button)
    {
        // At the lower bound without looping this does nothing, so no sound or event fires.
        if (!loopSelection && value <= min) return;
        value = CoreUtil.Loop(value - step, min, max);
        UpdateArrows(uiButton);
        MenuSounds.Play(MenuSounds.Event.SelectionChanged);
        if (onValueChanged != null)
        {
            onValueChanged(value);
        }
    }

    void OnRightClick(UIButton button)
    {
        if (!loopSelection && value >= max) return;
        value = CoreUtil.Loop(value + step, min, max);
        UpdateArrows(uiButton);
        MenuSounds.Play(MenuSounds.Event.SelectionChanged);
        if (onValueChanged != null)
        {
            onValueChanged(value);
        }
    }

    void OnLeftHold(UIButton button, float time)
    {
        // The hold is ignored while the previous delay counts down. Otherwise the next delay is
        // read from the curve at the current hold time and one step is taken.
        if (repeatTimer > 0) return;
        repeatTimer = repeatInterval.Evaluate(time);
        OnLeftClick(null);
    }

    void OnRightHold(UIButton button, float time)
    {
        if (repeatTimer > 0) return;
        repeatTimer = repeatInterval.Evaluate(time);
        OnRightClick(null);
    }

    public Func<ListIntToggleItem, string> getDisplayValue;
}
