/*
 * Lays out the RectTransforms in items as a column or row and resizes its own RectTransform to fit
 * them. The items list, not the hierarchy, decides order, and Sort brings both into line. Add and
 * Remove relayout at once unless skipLayout is passed, so a batch of changes can end with one
 * UpdateLayout call. Inactive items keep their place in the list but take no space.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ListLayout : MonoBehaviour
{
    public List<RectTransform> items = new List<RectTransform>(); 
    public float spacing;
    public bool keepPosition; 
    public Direction direction;

    public enum Direction
    {
        Vertical,
        Horizontal
    }

    public int count
    {
        get { return items.Count; }
    }

    public T Get<T>(int index) where T : MonoBehaviour
    {
        return items[index].GetComponent<T>();
    }

    public void CallForAll<T>(Action<T> action) where T : MonoBehaviour
    {
        for (int i=0; i < count; i++)
        {
            T t = items[i].GetComponent<T>();
            if (null != t)
            {
                action(t);
            }
        }
    }

    public RectTransform this[int index]
    {
        get { return items[index]; }
    }

    private RectTransform rectTransform_;
    public RectTransform rectTransform
    {
        get {
            if (null == rectTransform_)
            {
                rectTransform_ = GetComponent<RectTransform>();
            }
            return rectTransform_;
        }
    }
    
    public void Add(Transform tr, bool skipLayout = false)
    {
        // worldPositionStays is false, so the item keeps its local position, rotation and scale
        // under the list.
        tr.SetParent(transform, false);
        items.Add(tr as RectTransform);
        if (!skipLayout)
        {
            UpdateLayout();
        }
    }

    public void Remove(int index, bool skipLayout = false)
    {
        // Destroy takes effect at the end of the frame, but the entry leaves the list now.
        Destroy(items[index].gameObject);
        items.RemoveAt(index);
        if (!skipLayout)
        {
            UpdateLayout();
        }
    }

    public void Sort(Comparison<RectTransform> comparison)
    {
        items.Sort(comparison);
        for (int i=0; i < count; i++)
        {
            // Moving each item to the end in sorted order makes the sibling order match the list.
            items[i].SetAsLastSibling();
        }
        UpdateLayout();
    }

    public void Clear()
    {
        for(int i=0; i<count; i++)
        {
            Destroy(items[i].gameObject);
        }
        items.Clear();
        UpdateLayout();
    }

    public void UpdateLayout()
    {
        int activeChildCount = 0;

        if (direction == Direction.Vertical)
        {
            float height = 0;
            foreach (RectTransform child in items)
            {
                if (child.gameObject.activeSelf)
                {
                    activeChildCount++;
                    height += child.rect.height;
                }
            }
            // Total height is the active heights plus spacing between them: 40 and 60 with spacing
            // 10 give 110. Max keeps an empty list at 0 instead of -spacing.
            height += Mathf.Max(0, (activeChildCount - 1) * spacing);
                    
            Vector2 size = rectTransform.sizeDelta;
            Vector2 newSize = new Vector2(size.x, height);

            // With a centered pivot, shifting by half the size change keeps the top edge fixed;
            // growing by 20 moves the position down by 10.
            if (keepPosition)
            {
                Vector2 pos = rectTransform.anchoredPosition;
                pos -= (newSize - size) * 0.5f;
                rectTransform.anchoredPosition = pos;
            }
            rectTransform.sizeDelta = newSize;

            float h = 0; 
            foreach(RectTransform child in items)
            {
                if (child.gameObject.activeSelf)
                {
                    // Children stack downward from y = 0: with heights 40 and 60 and spacing 10,
                    // the centers land at -20 and -80.
                    child.anchoredPosition = new Vector2(0, h - child.rect.height * 0.5f);
                    h -= child.rect.height + spacing;
                }
            }
        }
        else
        {
            float width = 0;
            foreach (RectTransform child in items)
            {
                if (child.gameObject.activeSelf)
                {
                    activeChildCount++;
                    width += child.rect.width;
                }
            }

            width += Mathf.Max(0, (activeChildCount - 1) * spacing);
            Vector2 size = rectTransform.sizeDelta;
            Vector2 newSize = new Vector2(width, size.y);

            if (keepPosition)
            {
                Vector2 pos = rectTransform.anchoredPosition;
                // The shift goes the other way here, which keeps the left edge fixed for a
                // centered pivot.
                pos += (newSize - size) * 0.5f;
                rectTransform.anchoredPosition = pos;
            }
            rectTransform.sizeDelta = newSize;

            float w = 0;
            foreach (RectTransform child in items)
            {
                if (child.gameObject.activeSelf)
                {
                    // Children run rightward from x = 0, each centered on its own width.
                    child.anchoredPosition = new Vector2(w + child.rect.width * 0.5f, 0);
                    w += child.rect.width + spacing;
                }
            }
        }
    }
}
