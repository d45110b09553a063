/*
 * Plays the post-game world map travel from the current location to the next one.
 * InitializeTransition has to run first: it finds the start and end city transforms among child
 * PostgameWorldmapCity objects by their lower-case names, moves the camera to the start marker,
 * and advances the saved location ID. BeginAnimateTransition then starts a coroutine that fills
 * the start marker, draws the line to the end city, fills the end marker, waits three seconds and
 * sets isFinished. The fills, line growth and camera easing run on unscaled time.
 */
using System;
using System.Collections;
using UnityEngine;

public class PostgameWorldmap : MonoBehaviour {

    public Camera cameraTransform;

    public Renderer startPointMarker;
    public Renderer endPointMarker;

    public LineRenderer travelLine;

    public Transform startPoint;
    public Transform endPoint;
    public bool isStarted { get; private set; }
    public bool isFinished { get; private set; }

    #region Monobehaviour Functions
    private void Awake() {
    }
    private void Start() {
    }

    private void Update() {
    }
    #endregion

    public bool InitializeTransition() {
        // Returns false with no state change once the save is at the last location, as there is
        // no next city to travel to.
        if (Session.current.save.locationID >= Core.Instance.locationDatabase.locales.Count - 1) {
            return false;
        }
        PostgameWorldmapCity[] transitionCities = GetComponentsInChildren<PostgameWorldmapCity>();

        for(int i = 0; i < transitionCities.Length; i++) {
            // Compares the child's lower-cased object name with the location name lower-cased; if
            // nothing matches, startPoint keeps the value set in the inspector.
            if(transitionCities[i].cityName.Equals(Core.Instance.locationDatabase.CurrentLocation().name.ToLower()) ) {
                Debug.Log("Travel source = " + transitionCities[i].cityName);
                startPoint = transitionCities[i].transform;
            }

            // CurrentLocation().ID + 1 is a valid locale index, as checked above.
            if (transitionCities[i].cityName.Equals(Core.Instance.locationDatabase.locales[Core.Instance.locationDatabase.CurrentLocation().ID + 1].name.ToLower())) {
                Debug.Log("Travel target = " + transitionCities[i].cityName);
                endPoint = transitionCities[i].transform;
            }

        }
        cameraTransform.transform.position = startPointMarker.transform.position + new Vector3(0f, 0f, -0.5f);
        // The save is advanced here, before the animation plays, so it already points at the
        // destination.
        Session.current.save.locationID++;
        return true;
    }

    public void BeginAnimateTransition() {
        // The animation runs at most once per instance, because isStarted is only ever set to
        // true.
        if (isStarted)
            return;
        isStarted = true;
        isFinished = false;
        StartCoroutine(AnimateTransition());
    }

    /// <summary> Coroutine for animating and settings markers </summary>
    IEnumerator AnimateTransition() {
        // Renderer.material returns a per-renderer instance, so setting _FillAmount does not
        // change the shared material.
        Material matEndpoint = endPointMarker.material;
        endPointMarker.material = matEndpoint;

        Material matStartPoint = startPointMarker.material;
        startPointMarker.material = matStartPoint;

        float startMarkerFill=0, endMarkerFill=0;

        matEndpoint.SetFloat("_FillAmount", 0);
        matStartPoint.SetFloat("_FillAmount", 0);

        // The small negative z offset places the markers just in front of the city points.
        startPointMarker.transform.position = startPoint.position + new Vector3(0f, 0f, -0.02f);
        endPointMarker.transform.position = endPoint.position + new Vector3(0f, 0f, -0.02f);

        while (startMarkerFill < 1f) {
            cameraTransform.transform.position = Vector3.Lerp(cameraTransform.transform.position, startPointMarker.transform.position + new Vector3(0f, 0f, -0.5f), Time.unscaledDeltaTime * 4f); ;
            // The fill rises by 1.5 per second, so each marker takes about 0.67 s; the camera
            // eases toward a point 0.5 units in front with a factor of 4 times the frame time.
            startMarkerFill += Time.unscaledDeltaTime * 1.5f;
            matStartPoint.SetFloat("_FillAmount", startMarkerFill);
            yield return null;
        }

        float markerRadius = 0.005f;
        // The line runs from edge to edge of the markers, which is the distance minus one radius
        // at each end: cities 0.11 apart give 0.1 of line, drawn at 0.05 per second in 2 s.
        float distance = Vector3.Distance(startPoint.position, endPoint.position) - 2 * markerRadius;
        float lineLength = 0f;
        Vector3 direction = (endPoint.position - startPoint.position).normalized;
        travelLine.SetPosition(0, startPoint.position + direction * markerRadius);
        travelLine.SetPosition(1, startPoint.position + direction * markerRadius);

        // Turns the end marker to face along the travel direction, using its angle in the XY
        // plane.
        endPointMarker.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg );

        // If the cities are no more than two radii apart, distance is not positive and this loop
        // is skipped.
        while (lineLength < distance) {
            lineLength += Time.unscaledDeltaTime * 0.05f;
            travelLine.SetPosition(1, startPoint.position + direction * (markerRadius + lineLength));
            cameraTransform.transform.position = Vector3.Lerp(cameraTransform.transform.position, startPoint.position + direction * (markerRadius + lineLength) + new Vector3(0f, 0f, -0.5f), Time.unscaledDeltaTime * 4f);
            yield return null;
        }

        while (endMarkerFill < 1f) {
            cameraTransform.transform.position = Vector3.Lerp(cameraTransform.transform.position, endPointMarker.transform.position + new Vector3(0f, 0f, -0.5f), Time.unscaledDeltaTime * 4f);
            endMarkerFill += Time.unscaledDeltaTime * 1.5f;
            matEndpoint.SetFloat("_FillAmount", endMarkerFill);
            yield return null;
        }
        // Waits three seconds of scaled time before reporting that the animation is finished.
        yield return new WaitForSeconds(3f);
        isFinished = true;
    }

}
