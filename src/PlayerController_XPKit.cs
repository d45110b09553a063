public partial class PlayerController : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Adds each collected token's value to the player's info total.
    /// </summary>
    public void OnXPTokenCollected(int value)
    {
        info.collectedExp += value;
    }
}
