using UnityEngine;
using UnityEngine.UI;

public class WeatherForecast : MonoBehaviour
{
	public Text timeText;
	public Image weatherIcon;
	public Text tempertureText;

	/// <summary>
	/// Fills one forecast row. The caller formats time and temperature.
	/// </summary>
	public void SetData(string time, string temperture, Sprite weatherImage)
	{
		timeText.text = time;
		tempertureText.text = temperture;
		weatherIcon.sprite = weatherImage;
	}
}
