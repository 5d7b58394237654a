/*
 * Slides a RectTransform toward a target over a set time: Move records start, target and duration
 * and restarts the clock, and each Update advances linearly until time reaches duration. Home is
 * the position held at Awake.
 */
using UnityEngine;

// Slides a canvas between its home position, the center and the right
public class AnimatedUI : MonoBehaviour
{
	RectTransform rect;
	Vector2 home;
	Vector2 from;
	Vector2 to;
	float duration;
	float time;

	void Awake()
	{
		rect = GetComponent<RectTransform>();
		home = rect.anchoredPosition;
	}

	void Update()
	{
		if (time < duration)
		{
			time = Mathf.Min(time + Time.deltaTime, duration);
			// With a 0.5-second move, 0.25 seconds elapsed puts it halfway; a zero duration never
			// moves, as time < 0 is false.
			rect.anchoredPosition = Vector2.Lerp(from, to, time / duration);
		}
	}

	public void MoveToCenter(float seconds)
	{
		Move(Vector2.zero, seconds);
	}

	public void MoveToRight(float seconds)
	{
		Move(new Vector2(rect.sizeDelta.x, 0), seconds);
	}

	public void MoveToHome(float seconds)
	{
		Move(home, seconds);
	}

	public bool IsCentered()
	{
		return rect.anchoredPosition == Vector2.zero;
	}

	void Move(Vector2 target, float seconds)
	{
		from = rect.anchoredPosition;
		to = target;
		duration = seconds;
		time = 0.0f;
	}
}
