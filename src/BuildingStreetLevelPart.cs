using UnityEngine;

public class BuildingStreetLevelPart : MonoBehaviour
{

    /// <summary>
    /// Plain setting for other scripts to read; nothing in this class uses it.
    /// </summary>
    public int size = 1;

    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
