/*
 * Turns a globe camera to face the saved location and moves the main camera near or far. Start
 * spawns one marker per locale as a sibling of the prefab, so marker i matches locale i. Update
 * does nothing until a session with a save exists, then uses locationID to pick a marker.
 */
using UnityEngine;
using System.Collections.Generic;

public class HoloEarth : MonoBehaviour
{
    public Transform cityMarkerPrefab;

    public List<Transform> citymarkers;
    public Transform cameraTransform;
    public Transform cameraTransformMain;

    public float farDistance = 150;
    public float nearDistance = 20;

    void Start()
    {
        citymarkers = new List<Transform>();
        for(int i=0; i<Core.Instance.locationDatabase.locales.Count; i++)
        {
            Transform marker = GameObject.Instantiate(cityMarkerPrefab);
            citymarkers.Add(marker);

            marker.parent = cityMarkerPrefab.parent;
            marker.localPosition = Vector3.zero;
            marker.localScale = Vector3.one;
            // Markers differ only in rotation, so the locale is carried by the marker's forward
            // axis, which Update aims the camera along.
            marker.localRotation = Quaternion.Euler(Core.Instance.locationDatabase.locales[i].globeMarkerRotation);
        }

        cityMarkerPrefab.gameObject.SetActive(false);
    }

    void Update()
    {
        if (Session.current == null)
            return;

        if (Session.current.save == null)
            return;

        cameraTransform.localRotation = Quaternion.Lerp(cameraTransform.localRotation, Quaternion.LookRotation(citymarkers[Session.current.save.locationID].forward, Vector3.up), Time.unscaledDeltaTime * 3);
        // The last marker is shown only while the last locale is selected.
        citymarkers[citymarkers.Count - 1].gameObject.SetActive(Session.current.save.locationID == Core.Instance.locationDatabase.locales.Count - 1);

        // Below -0.95 the main camera faces nearly opposite the marker's forward axis, more than
        // about 162 degrees apart. It then moves toward nearDistance at 2.15 units per second, and
        // otherwise toward farDistance at 5.15.
        if(Vector3.Dot(citymarkers[Session.current.save.locationID].forward, cameraTransformMain.forward) < -0.95f)
            cameraTransformMain.localPosition = Vector3.MoveTowards(cameraTransformMain.localPosition, Vector3.forward * nearDistance, Time.deltaTime * 2.15f);
        else
            cameraTransformMain.localPosition = Vector3.MoveTowards(cameraTransformMain.localPosition, Vector3.forward * farDistance, Time.deltaTime * 5.15f);
    }
}
