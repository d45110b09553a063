/*
 * Keeps a content RectTransform positioned inside this view on up to two axes. Each axis has a
 * normalized scroll value from 0 to 1. Every frame, Update eases `values` toward `targetValues`
 * and then either aligns content that fits or offsets content that overflows. Scrollbars are
 * shown, hidden and synced from the same values. Scrollbar drags and the `value` setter write both
 * vectors at once so the scroll jumps without easing, while ScrollToView only moves the target so
 * the view glides there.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Update also runs in the editor, so content placement and alignment can be previewed without
/// entering play mode.
/// </summary>
[ExecuteInEditMode]
public class ContentScroll : MonoBehaviour
{
    public enum Align
    {
        Low = 0,
        Middle = 1,
        High = 2,
    }

    public RectTransform content;

    public bool horizontal;
    public bool vertical = true;

    /// <summary>
    /// Current eased scroll position per axis. It is clamped to 0..1 only while that axis can
    /// scroll and is forced to 0 while it cannot.
    /// </summary>
    public Vector2 values;
    public bool invertX;
    public bool invertY;

    public Align horizontalAlign = Align.Middle;
    public Align verticalAlign = Align.High;

    /// <summary>
    /// A horizontal-only view maps to x; every other combination, including both axes enabled, maps
    /// to y.
    /// </summary>
    public float value
    {
        get
        {
            return (horizontal && !vertical) ? values.x : values.y;
        }
        set
        {
            if(horizontal && !vertical)
            {
                // Setting the target together with the value stops Update from easing back toward
                // an old target.
                targetValues.x = values.x = value;
            }
            else
            {
                targetValues.y = values.y = value;
            }
        }
    }

    public float scrollSpeed = 10;

    /// <summary>
    /// Destination that `values` eases toward. Update does not clamp it, but an out-of-range target
    /// is cut back to 0..1 when `values` is clamped.
    /// </summary>
    public Vector2 targetValues;

    public UnityEngine.UI.Scrollbar horizontalScrollbar;
    public UnityEngine.UI.Scrollbar verticalScrollbar;

    RectTransform rectTransform_;

    public RectTransform rectTransform
    {
        get
        {
            if(rectTransform_ == null)
            {
                rectTransform_ = GetComponent<RectTransform>();
            }
            return rectTransform_;
        }
    }

    public Vector2 viewSize
    {
        get
        {
            return new Vector2(rectTransform.rect.width, rectTransform.rect.height);
        }
    }

    public Vector2 contentSize
    {
        get
        {
            return new Vector2(content.rect.width, content.rect.height);
        }
    }

    public Vector2 deltaSize
    {
        get
        {
            // Positive on an axis where the content overflows the view; this is the travel
            // distance that a scroll value of 1 covers.
            return contentSize - viewSize;
        }
    }

    void Update()
    {
        if(content == null)
        {
            return;
        }

        if (horizontal)
        {
            // Exponential easing on unscaled time, so scrolling still moves while the game is
            // paused. With scrollSpeed 10 at 60 fps, each frame closes about a sixth of the
            // remaining gap.
            values.x = Mathf.Lerp(values.x, targetValues.x, Time.unscaledDeltaTime * scrollSpeed);
        }
        if (vertical)
        {
            values.y = Mathf.Lerp(values.y, targetValues.y, Time.unscaledDeltaTime * scrollSpeed);
        }

        Vector2 anchoredPosition = content.anchoredPosition;

        // Covers both an axis that is switched off and content that fits inside the view. Neither
        // case can scroll.
        if (!horizontal || contentSize.x <= viewSize.x)
        {
            targetValues.x = values.x = 0;

            switch(horizontalAlign)
            {
                case Align.Low:
                    // Low and High place the content flush with one side of the view. With view
                    // 100 and content 60, Low gives -30, High gives +30 and Middle centres it at
                    // 0.
                    anchoredPosition.x = -viewSize.x * 0.5f + contentSize.x * 0.5f;
                    break;
                case Align.Middle:
                    anchoredPosition.x = 0;
                    break;
                case Align.High:
                    anchoredPosition.x = viewSize.x * 0.5f - contentSize.x * 0.5f;
                    break;
            }

            if(horizontalScrollbar != null)
            {
                horizontalScrollbar.gameObject.SetActive(false);
            }
        }
        else
        {
            values.x = Mathf.Clamp01(values.x);

            // Maps the value linearly across the overflow. With view 100 and content 300 (delta
            // 200), value 0 gives +100, value 0.5 gives 0 and value 1 gives -100; invertX swaps
            // the two ends.
            anchoredPosition.x = -viewSize.x * 0.5f + contentSize.x * 0.5f - deltaSize.x * (invertX ? (1 - values.x) : values.x);

            if (horizontalScrollbar != null)
            {
                horizontalScrollbar.gameObject.SetActive(true);
                // Pushed every frame so the bar follows eased and programmatic scrolling as well
                // as drags.
                horizontalScrollbar.value = values.x;
            }
        }

        if (!vertical || contentSize.y <= viewSize.y)
        {
            targetValues.y = values.y = 0;

            switch (verticalAlign)
            {
                case Align.Low:
                    anchoredPosition.y = -viewSize.y * 0.5f + contentSize.y * 0.5f;
                    break;
                case Align.Middle:
                    anchoredPosition.y = 0;
                    break;
                case Align.High:
                    anchoredPosition.y = viewSize.y * 0.5f - contentSize.y * 0.5f;
                    break;
            }

            if (verticalScrollbar != null)
            {
                verticalScrollbar.gameObject.SetActive(false);
            }
        }
        else
        {
            values.y = Mathf.Clamp01(values.y);

            // Same mapping as the horizontal axis. For example, view 100 and content 400 give +150
            // at value 0 and -150 at value 1.
            anchoredPosition.y = -viewSize.y * 0.5f + contentSize.y * 0.5f - deltaSize.y * (invertY ? (1 - values.y) : values.y);

            if (verticalScrollbar != null)
            {
                verticalScrollbar.gameObject.SetActive(true);
                verticalScrollbar.value = values.y;
            }
        }

        content.anchoredPosition = anchoredPosition;
    }

    /// <summary>
    /// `pos` and `size` describe an item's centre and extent in content coordinates. Adding the
    /// content's current offset puts the item in view space.
    /// </summary>
    public void ScrollToView(Vector2 pos, Vector2 size)
    {
        Vector2 wpos = pos + content.anchoredPosition;

        if (horizontal && contentSize.x > viewSize.x)
        {
            // How far the item's high edge sticks out past the view's high edge (maxW), and how
            // far its low edge sticks out past the low edge (minW, negative when it does).
            float maxW = wpos.x + size.x * 0.5f - viewSize.x * 0.5f;
            float minW = wpos.x - size.x * 0.5f + viewSize.x * 0.5f;

            if (maxW > 0)
            {
                // The overflow is converted to scroll units by dividing by deltaSize and applied
                // to the current eased value, not the old target. With delta 200, value 0.5 and
                // maxW 40, the target becomes 0.3. If the item is larger than the view, both tests
                // pass and the minW branch wins.
                targetValues.x = Mathf.Clamp01(values.x - maxW / deltaSize.x);
            }
            if (minW < 0)
            {
                targetValues.x = Mathf.Clamp01(values.x - minW / deltaSize.x);
            }
        }

        if (vertical && contentSize.y > viewSize.y)
        {
            float maxW = wpos.y + size.y * 0.5f - viewSize.y * 0.5f;
            float minW = wpos.y - size.y * 0.5f + viewSize.y * 0.5f;

            if (maxW > 0)
            {
                targetValues.y = Mathf.Clamp01(values.y - maxW / deltaSize.y);
            }
            if (minW < 0)
            {
                targetValues.y = Mathf.Clamp01(values.y - minW / deltaSize.y);
            }
        }
    }

    public T GetContent<T>()
    {
        return content != null ? content.GetComponent<T>() : default(T);
    }

    ListLayout list_;

    public ListLayout list
    {
        get
        {
            // Returns null while no content is assigned. Otherwise the lookup is done once and
            // cached.
            return content != null ? (list_ ?? (list_ = content.GetComponent<ListLayout>())) : null;
        }
    }

    UIScroll uiScroll_;
    public UIScroll uiScroll
    {
        get
        {
            return uiScroll_ ?? (uiScroll_ = GetComponent<UIScroll>());
        }
    }


    /// <summary>
    /// Listeners are added here and removed in OnDisable, so repeated enable/disable cycles leave
    /// exactly one subscription per scrollbar.
    /// </summary>
    void OnEnable()
    {
        if (horizontalScrollbar)
        {
            horizontalScrollbar.onValueChanged.AddListener(SetHorizontalValue);
        }
        if (verticalScrollbar)
        {
            verticalScrollbar.onValueChanged.AddListener(SetVerticalValue);
        }
    }

    void OnDisable()
    {
        if(horizontalScrollbar)
        {
            horizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalValue);
        }
        if (verticalScrollbar)
        {
            verticalScrollbar.onValueChanged.RemoveListener(SetVerticalValue);
        }
    }

    void SetHorizontalValue(float value)
    {
       // Index 0 is x. Writing both vectors makes a drag move the content immediately, without
       // easing.
       values[0] = targetValues[0] = value;
    }

    void SetVerticalValue(float value)
    {
        values[1] = targetValues[1] = value;
    }
}
