/*
 * Fills one hourly forecast entry with its time label, temperature text and condition icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeatherForecast : MonoBehaviour
{
	public Text timeText;
	public Image weatherIcon;
	public Text tempertureText;

	public void SetData(string time, string temperature, Sprite weatherImage)
	{
		timeText.text = time;
		tempertureText.text = temperature;
		weatherIcon.sprite = weatherImage;
	}
}
