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
	float time = snapTime;

	void Awake()
	{
		scrollRect = GetComponent<ScrollRect>();
	}

	void Update()
	{
		if (time < snapTime)
		{
			time = Mathf.Min(time + Time.deltaTime, snapTime);
			scrollRect.horizontalNormalizedPosition = Mathf.Lerp(from, target, time / snapTime);
		}
	}

	public void SnapTo(int index)
	{
		from = scrollRect.horizontalNormalizedPosition;
		target = numItems > 1 ? (float)index / (numItems - 1) : 0.0f;
		time = 0.0f;
	}
}
