/*
 * Switches a set of UI targets between indexed presets: a state index selects one entry from the
 * array that matches changeProperty, and UpdateState applies it to that property's target list.
 * Colors fade through CrossFadeColor; sprites, fills, texts, alpha and active or enabled flags are
 * set directly, and the State mode drives other GraphicState components. After applying, the same
 * index is pushed to each subState recursively, capped at depth 10. OnEnable reapplies the current
 * state instantly.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicState : MonoBehaviour
{
    /// <summary>
    /// Alpha and Fill both read alphas, and Active and Enabled both read states.
    /// </summary>
    public enum ChangeProperty
    {
        Color,
        Sprite,
        Text,
        Alpha,
        Active,
        Enabled,
        Fill,
        State,
    }

    public ChangeProperty changeProperty;
    public Graphic[] graphicTargets;
    public CanvasGroup[] alphaTargets;
    /// <summary>
    /// Active toggles each target's GameObject, while Enabled toggles only the component itself.
    /// </summary>
    public MonoBehaviour[] stateTargets;
    public GraphicState[] stateIndexTargets;
    public Color[] colors;
    public Sprite[] sprites;
    public string[] texts;
    public float[] alphas;
    public bool[] states;
    public int[] stateIndexes;    
    public float colorMultiplier = 1f;
    public ScriptableObject dataSource;
    public GraphicState[] subStates;

    /// <summary>
    /// Serialized, so it can be set in the Inspector and is reapplied when the object is enabled.
    /// </summary>
    [SerializeField]
    int stateIndex;
    /// <summary>
    /// Default fade time in seconds, used whenever a call passes -1.
    /// </summary>
    public float duration = 0.1f;

    /// <summary>
    /// A ColorArray data source replaces the local colors array entirely.
    /// </summary>
    public Color[] colorSource => dataSource is ColorArray asColorArray ? asColorArray.items : colors;

    public int stateCount
    {
        get
        {
            switch(changeProperty)
            {
                case ChangeProperty.Color:
                    // Only Color guards against a missing array; the other modes read Length
                    // directly, so their array must be assigned.
                    return colorSource == null ? 0 : colorSource.Length;
                case ChangeProperty.Sprite:
                    return sprites.Length;
                case ChangeProperty.Text:
                    return texts.Length;
                case ChangeProperty.Alpha:
                case ChangeProperty.Fill:
                    return alphas.Length;
                case ChangeProperty.Active:
                case ChangeProperty.Enabled:
                    return states.Length;
                case ChangeProperty.State:
                    return stateIndexes.Length;
                default: return 0;
            }
        }
    }

    public int GetState()
    {
        return stateIndex;
    }

    public void SetState(int stateIndex, bool instant = false)
    {
        // Clamped to the valid range: with 3 states, 7 becomes 2 and -4 becomes 0; with 0 states
        // Mathf.Clamp gets a max of -1 and yields 0 or -1, both out of range, so only subStates
        // are updated.
        this.stateIndex = Mathf.Clamp(stateIndex, 0, stateCount - 1);
        UpdateState(-1f, instant, 0);
    }

    public void SetState(int stateIndex, float duration)
    {
        // Compares the raw index before clamping, so repeating an out-of-range index still
        // reapplies; an explicit duration replaces the field for this change.
        if(this.stateIndex == stateIndex || stateCount == -1) return;
        this.stateIndex = Mathf.Clamp(stateIndex, 0, stateCount - 1);
        UpdateState(duration, false, 0);
    }

    public void UpdateState()
    {
        UpdateState(-1f, true, 0);
    }

    void UpdateState(float duration, bool instant, int depth)
    {
        // The cap stops endless recursion when subStates refer back to each other; depths 0 to 10
        // are applied, 11 levels in all.
        if(depth > 10)
        {
            Debug.LogWarning("GraphicState.UpdateState: Substate depth limit exceeded");
            return;
        }
        if(stateIndex > -1 && stateIndex < stateCount)
        {
            switch(changeProperty)
            {
                case ChangeProperty.Color:
                    foreach(var graphic in graphicTargets)
                    {
                        if(null == graphic) continue;
                        // The fade time is 0 when instant, inactive in the hierarchy or outside
                        // Play mode, and -1 selects the field; the fade ignores time scale, so it
                        // still runs while the game is paused.
                        graphic.CrossFadeColor(colorSource[stateIndex] * colorMultiplier, instant || !gameObject.activeInHierarchy || !Application.isPlaying ? 0f : duration == -1 ? this.duration : duration, true, true);
                    }
                    break;
                case ChangeProperty.Sprite:
                    foreach(var graphic in graphicTargets)
                    {
                        // Targets of the wrong Graphic type are skipped rather than failing the
                        // cast.
                        if(null == graphic || !(graphic is Image)) continue;
                        (graphic as Image).sprite = sprites[stateIndex];
                    }
                    break;
                case ChangeProperty.Fill:
                    foreach(var graphic in graphicTargets)
                    {
                        if(null == graphic || !(graphic is Image)) continue;
                        (graphic as Image).fillAmount = alphas[stateIndex];
                    }
                    break;
                case ChangeProperty.Text:
                    foreach(var graphic in graphicTargets)
                    {
                        if(null == graphic || !(graphic is Text)) continue;
                        (graphic as Text).text = texts[stateIndex];
                    }
                    break;
                case ChangeProperty.Alpha:
                    foreach(var canvasGroup in alphaTargets)
                    {
                        if(null == canvasGroup) continue;
                        canvasGroup.alpha = alphas[stateIndex];
                    }
                    break;
                case ChangeProperty.Active:
                    foreach(var target in stateTargets)
                    {
                        if(null == target) continue;
                        target.gameObject.SetActive(states[stateIndex]);
                    }
                    break;
                case ChangeProperty.Enabled:
                    foreach(var target in stateTargets)
                    {
                        if(null == target) continue;
                        target.enabled = states[stateIndex];
                    }
                    break;
                case ChangeProperty.State:
                    foreach(var target in stateIndexTargets)
                    {
                        if(null == target) continue;
                        // Uses the other component's SetState with instant false, so it fades with
                        // its own duration and starts its own depth count at 0.
                        target.SetState(stateIndexes[stateIndex]);
                    }
                    break;
            }
        }
        if(subStates != null)
        {
            foreach(var substate in subStates)
            {
                if(null == substate) continue;
                // Each substate gets the raw index and checks it against its own stateCount, so
                // one with fewer entries skips applying but still forwards the index to its own
                // subStates.
                substate.stateIndex = stateIndex;
                substate.UpdateState(duration, instant, depth + 1);
            }
        }
    }

    void OnEnable()
    {
        // Reapplies instantly so the targets match the stored index each time the object is
        // activated.
        UpdateState(-1f, true, 0);
    }
}
