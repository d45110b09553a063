/*
 * A 0 to 1 slider row moved by step through arrow clicks or held Left and Right actions, or
 * dragged directly when selected with a mouse. changedBy records who set the value so
 * OnValueChanged can pick the click sound. Button steps always try to click, drags click only on
 * entering a new clickSoundStep segment, and script sets stay silent. clickSoundInterval can
 * rate-limit clicks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class ListSliderItem : ListItem
{
    public float step = 0.1f;

    public Slider slider;
    public UIButton leftArrow;
    public UIButton rightArrow;

    public Action<float> onValueChanged;

    private ChangedBy changedBy;
    private int down;
    private float downTimer;
    private float clickTimer;

    public float clickSoundStep = 0.1f;
    public float clickSoundInterval = 0;
    private int clickSoundSegment;
    private float clickSoundTimer;

    public float value
    {
        get { return slider.value; }
        set
        {
            changedBy = ChangedBy.Script;
            slider.value = value;
        }
    }

    private bool skipOnChangedEvent;

    void OnDisable()
    {
        downTimer = 0;
        clickTimer = 0;
        clickSoundTimer = 0;
        skipOnChangedEvent = false;

        uiButton.onSelectedChanged -= UpdateArrows;
        leftArrow.onClick -= OnLeftClick;
        rightArrow.onClick -= OnRightClick;
        slider.onValueChanged.RemoveListener(OnValueChanged);
    }

    void OnEnable()
    {
        uiButton.onSelectedChanged -= UpdateArrows;
        uiButton.onSelectedChanged += UpdateArrows;
        leftArrow.onClick -= OnLeftClick;
        leftArrow.onClick += OnLeftClick;
        rightArrow.onClick -= OnRightClick;
        rightArrow.onClick += OnRightClick;
        slider.onValueChanged.RemoveListener(OnValueChanged);
        slider.onValueChanged.AddListener(OnValueChanged);
        // Syncs the segment so changes made while disabled do not click on the next drag.
        clickSoundSegment = currentClickSoundSegment;
        UpdateArrows(uiButton);
    }
    
    void Update()
    {
        if (clickSoundTimer > 0) clickSoundTimer -= Time.unscaledDeltaTime;

        if (uiButton.isSelected && uiButton.menu.isInteractable && uiButton.menu.isVisible)
        {
            // The slider itself takes pointer input only when the button reports a mouse; gamepad
            // input goes through the actions below.
            slider.interactable = uiButton.hasMouse;
            int dir = uiButton.menu.input.GetButton(RewiredActions.Left) ? -1 : uiButton.menu.input.GetButton(RewiredActions.Right) ? 1 : 0;
            // A new press steps at once and arms a 0.30 s delay. While held, steps are skipped
            // until the delay runs out, then repeat every 0.30 s, or every 0.03 s once held longer
            // than 0.4 s.
            if (down != dir || dir == 0)
            {
                downTimer = 0;
                clickTimer = 0;
                down = dir;
                clickTimer = 0.30f;
            }
            else
            {
                downTimer += Time.unscaledDeltaTime;
                if (clickTimer > 0)
                {
                    clickTimer -= Time.unscaledDeltaTime;
                    dir = 0;
                }
                else
                {
                    clickTimer = downTimer > 0.4f ? 0.03f : 0.30f;
                }
            }

            if (dir == -1 && value > 0)
            {
                changedBy = ChangedBy.Button;
                slider.value = Mathf.Clamp01(slider.value - step);
                return;
            }
            if (dir == 1 && value < 1)
            {
                changedBy = ChangedBy.Button;
                slider.value = Mathf.Clamp01(slider.value + step);
                return;
            }
        }
        else
        {
            down = 0;
            downTimer = 0;
            clickTimer = 0;
            slider.interactable = false;
        }
    }

    void UpdateArrows(UIButton button)
    {
        if (uiButton.isSelected)
        {
            leftArrow.gameObject.SetActive((value > 0));
            rightArrow.gameObject.SetActive((value < 1f));
        }
        else
        {
            leftArrow.gameObject.SetActive(false);
            rightArrow.gameObject.SetActive(false);
        }
    }

    void OnLeftClick(UIButton button)
    {
        changedBy = ChangedBy.Button;
        slider.value = Mathf.Clamp01(slider.value - step);
    }

    void OnRightClick(UIButton button)
    {
        changedBy = ChangedBy.Button;
        slider.value = Mathf.Clamp01(slider.value + step);
    }

    void OnValueChanged(float v)
    {
        UpdateArrows(uiButton);
        // Dragging is the None case. With clickSoundStep 0.1, moving from 0.34 (segment 3) to 0.36
        // (segment 4) clicks, but moving to 0.30 does not.
        if (changedBy == ChangedBy.None && clickSoundSegment != currentClickSoundSegment)
        {
            PlayClickSound();
            clickSoundSegment = currentClickSoundSegment;
        }
        else if (changedBy == ChangedBy.Button)
        {
            PlayClickSound();
        }
        if (onValueChanged != null) onValueChanged(value);
        // Resetting here means any change not marked as Script or Button is treated as a drag.
        changedBy = ChangedBy.None;
    }

    void PlayClickSound()
    {
        if (clickSoundTimer <= 0)
        {
            MenuSounds.Play(MenuSounds.Event.SliderClick);
            // An interval of 0 leaves the timer at 0, so every request clicks.
            if (clickSoundInterval > 0) clickSoundTimer = clickSoundInterval;
        }
    }

    /// <summary>
    /// Rounded, so segment boundaries lie halfway between multiples of clickSoundStep.
    /// </summary>
    int currentClickSoundSegment { get { return Mathf.RoundToInt(value / clickSoundStep); } }

    public enum ChangedBy
    {
        None,
        Script,
        Button
    }
}
