/*
 * Sets a component's enabled flag after a delay. Property attaches a Change to the target's
 * GameObject. Update counts the time down, applies the value and then removes itself. Disabling
 * the Change destroys it, which drops the pending change.
 */
using UnityEngine;

public class Change : MonoBehaviour
{
    public enum TargetProperty
    {
        Enabled,
    }

    Component target;
    TargetProperty targetProperty;
    bool boolValue;
    float time;

    public static void Property(Component target, TargetProperty targetProperty, bool value, float time)
    {
        var change = target.gameObject.AddComponent<Change>();
        change.target = target;
        change.targetProperty = targetProperty;
        change.time = time;
        change.boolValue = value;
    }

    void OnDisable()
    {
        Destroy(this);
    }


    void Update()
    {
        time -= Time.deltaTime;

        // A time of zero or less is applied on the first Update.
        if (time <= 0)
        {
            switch (targetProperty)
            {
                case TargetProperty.Enabled:
                    // Collider is not a Behaviour, so it needs its own branch. Other component
                    // types are left unchanged.
                    if (target is Collider)
                        ((Collider)target).enabled = boolValue;
                    else if (target is Behaviour)
                        ((Behaviour)target).enabled = boolValue;

                    break;
            }

            Destroy(this);
        }
    }
}
