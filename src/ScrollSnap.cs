using UnityEngine;
using UnityEngine.UI;

// Slides the device ScrollRect to one of its panels
public class ScrollSnap : MonoBehaviour
{
	const float snapTime = 0.25f;

	public int numItems;

	ScrollRect scrollRect;
	float from;
	float target;
	float position;
	float time = snapTime;

	void Awake()
	{
		scrollRect = GetComponent<ScrollRect>();
	}

	void Update()
	{
		// A position set elsewhere (ShowDevice without sliding) ends the slide
		if (time < snapTime && scrollRect.horizontalNormalizedPosition == position)
		{
			time = Mathf.Min(time + Time.deltaTime, snapTime);
			position = Mathf.Lerp(from, target, time / snapTime);
			scrollRect.horizontalNormalizedPosition = position;
		}
	}

	public void SnapTo(int index)
	{
		from = scrollRect.horizontalNormalizedPosition;
		position = from;
		target = numItems > 1 ? (float)index / (numItems - 1) : 0.0f;
		time = 0.0f;
	}
}
