/*
 * Slides a panel between its laid-out position and a spot one panel height above it. Show and Hide
 * only set the direction and reset the clock, and Update moves the panel each frame until the
 * elapsed time reaches the duration.
 */
using UnityEngine;

public class DevicePopup : MonoBehaviour {
    bool show;
    RectTransform rectTransform;
    Vector2 startingPosition;
    Vector2 targetPosition;
    float timeToAnimate;
    float timeAnimating;

	// Use this for initialization
	void Start () {
        rectTransform = GetComponent<RectTransform> ();
        targetPosition = rectTransform.anchoredPosition;
        // The panel starts at the hidden spot and stays off its layout position until the first
        // Show.
        startingPosition = new Vector2 (targetPosition.x, targetPosition.y + rectTransform.sizeDelta.y);
        rectTransform.anchoredPosition = startingPosition;
	}
	
	// Update is called once per frame
	void Update () {
        if (timeAnimating < timeToAnimate) {
            timeAnimating += Time.deltaTime;
            if (timeAnimating > timeToAnimate) {
                timeAnimating = timeToAnimate;
            }

            if (show) {
                rectTransform.anchoredPosition = Vector2.Lerp (startingPosition, targetPosition, timeAnimating / timeToAnimate);
            }
            else {
                rectTransform.anchoredPosition = Vector2.Lerp (targetPosition, startingPosition, timeAnimating / timeToAnimate);
            }
        }
	}

    public void Show(float timeToAnimate = 0.5f) {
        if (!show) {
            show = true;
            this.timeToAnimate = timeToAnimate;
            timeAnimating = 0.0f;
        }
    }

    /// <summary>
    /// Hiding midway through a show: after 0.2 of 0.5 seconds the clock restarts at 0.3, so the
    /// reverse slide begins at 60%.
    /// </summary>
    public void Hide(float timeToAnimate = 0.5f) {
        if (show) {
            show = false;
            this.timeToAnimate = timeToAnimate;
            // A hide before the show has ended starts from where the panel is.
            timeAnimating = timeToAnimate - Mathf.Min(timeAnimating, timeToAnimate);
        }
    }
}
