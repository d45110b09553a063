/*
 * Base trap: Initialize allows activation, and Activate does nothing unless overridden.
 */
using UnityEngine;

public class PVPTrap : MonoBehaviour
{
    public bool allowActivation { get; protected set; }

    public virtual void Initialize() {
        allowActivation = true;
    }
    public virtual void Activate() {}
}
