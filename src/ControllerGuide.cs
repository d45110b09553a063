/*
 * Chooses which input guide to display when the object is enabled. The keyboard-and-mouse panel is
 * shown when the main player's input has a mouse and that panel is assigned; otherwise the gamepad
 * panel is shown, and the handheld-console panels stay hidden.
 */
using UnityEngine;
using Rewired;

public class ControllerGuide : MonoBehaviour
{
    const string NS_HANDHELD_GUID = "1fbdd13b-0795-4173-8a95-a2a75de9d204";

    public GameObject xboxOne;
    public GameObject keyboardMouse;

    public GameObject nintendoRoot;
    public GameObject nintendoHandheld;
    public GameObject nintendoDual;

    void OnEnable()
    {
        nintendoRoot.SetActive(false);

        if (PlayersManager.mainInput.controllers.hasMouse && keyboardMouse)
        {
            keyboardMouse.SetActive(true);
            xboxOne.SetActive(false);
        }
        else
        {
            // keyboardMouse may be unassigned here, hence the conditional call.
            keyboardMouse?.SetActive(false);
            xboxOne.SetActive(true);
        }
    }
}
