/// <summary>
/// TakeDamage passes 0 as setOnFireProb whenever the caller leaves that argument out.
/// </summary>
public interface iDestroyableObject {
    // Methods
    void TakeDamage(float d, PlayerController sender, UnityEngine.Vector3 hitPoint, float setOnFireProb = 0f);
}
