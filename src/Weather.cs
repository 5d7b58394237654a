/*
 * Fetches weather for the current location and fills the weather panel with the location,
 * temperature, condition icon and up to 24 hourly forecast entries built from a prefab. Update
 * starts the fetch coroutine whenever refreshWeather is set, which happens at startup, after the
 * component is disabled, and once location polling ends. The coroutine makes two requests in turn:
 * one for the sunrise and sunset hours, which pick the day or night sprite list, and one for
 * current conditions and the hourly forecast. Condition text is turned into a sprite index through
 * weatherStrings.
 */
using SimpleJSON;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class Weather : MonoBehaviour
{
	public enum WeatherType
	{
		Unknown,
		Clear,
		Sunny,
		Cloudy,
		Overcast,
		Fog,
		PartlyCloudy,
		MostlyCloudy,
		PartlySunny,
		MostlySunny,
		ScatteredClouds,
		Rain,
		ChanceOfRain,
		Sleet,
		Snow,
		Flurries,
		Wind,
		Thunderstorm,
		Thunderstorms
	}

	/// <summary>
	/// These are in the same order as WeatherType and as the sprite lists, and IndexOf needs an
	/// exact match with the condition text from the response.
	/// </summary>
	private string[] weatherStrings = 
	{
		"Unknown",
		"Clear",
		"Sunny",
		"Cloudy",
		"Overcast",
		"Fog",
		"Partly Cloudy",
		"Mostly Cloudy",
		"Partly Sunny",
		"Mostly Sunny",
		"Scattered Clouds",
		"Rain",
		"Chance of Rain",
		"Sleet",
		"Snow",
		"Flurries",
		"Wind",
		"Thunderstorm",
		"Thunderstorms"
	};

    private const string weatherUrl = "http://api.wunderground.com/api/YOUR_API_KEY/";
	private const string hourlyUrlBase = "http://api.wunderground.com/api/YOUR_API_KEY/conditions/hourly/q/";
	private const string sunshineUrlBase = "http://api.wunderground.com/api/YOUR_API_KEY/astronomy/q/";

	public Text locationText;
	public Text tempertureText;
	public Image weatherImage;
	public List<Sprite> weatherDayImages;
	public List<Sprite> weatherNightImages;

	public GameObject forecastPrefab;
	public GameObject forecastContent;
	List<WeatherForecast> weatherForecast;

	/// <summary>
	/// Stays set while polling runs, so a single refresh fires when polling stops.
	/// </summary>
	bool newLocation;
	bool refreshWeather = true;
	LocationManager locationManager;

	void Start() 
	{
		weatherForecast = new List<WeatherForecast>();
		locationManager = GameObject.Find("LocationManager").GetComponent<LocationManager>();
	}
	
	void Update()
	{
		if(refreshWeather)
		{
			StartCoroutine("GetWeatherData");
			refreshWeather = false;
		}

		// While polling, the flag is set on every frame; on the first frame after polling ends,
		// the flag is cleared and a refresh is queued, and the next Update starts the coroutine.
		if (locationManager.Polling())
		{
			newLocation = true;
		}
		else if(newLocation)
		{
			newLocation = false;
			refreshWeather = true;
		}
	}

	void OnDisable()
	{
		// Ensures the next Update after re-enabling fetches fresh data.
		refreshWeather = true;
	}
	
	IEnumerator GetWeatherData()
	{
		if(!locationManager.GPSValid() && !locationManager.LocalValid())
			yield break;

		// Underscores are shown as spaces here, but the raw city name goes into the request paths;
		// on success the label is replaced by the response's display name.
		locationText.text = locationManager.City().Replace("_", " ") + ", " + locationManager.State();
		WWW www = new WWW(sunshineUrlBase + locationManager.State() + "/" + locationManager.City() + ".json");
		yield return (www);
		// A failed request leaves the rest of the view as it was.
		if (!string.IsNullOrEmpty(www.error))
			yield break;

		var sunshineData = JSON.Parse(www.text);
        int sunrise = sunshineData["sun_phase"]["sunrise"]["hour"].AsInt;
		int sunset = sunshineData["sun_phase"]["sunset"]["hour"].AsInt;

		www = new WWW (hourlyUrlBase + locationManager.State() + "/" + locationManager.City() + ".json");
		yield return (www);
		if (!string.IsNullOrEmpty(www.error))
			yield break;

		var weatherData = JSON.Parse(www.text);

		int hour = weatherData["hourly_forecast"][0]["FCTTIME"]["hour"].AsInt - 1;
		
		List<Sprite> images;

		// For example, with sunrise 6 and sunset 20, a first forecast hour of 8 gives 7 and day
		// images, while 21 gives 20, which is not below 20, so night images.
		if(hour > sunrise && hour < sunset)
		{
			images = weatherDayImages;
		}
		else
		{
			images = weatherNightImages;
		}

		// The cast truncates, so 72.9 shows as "72°".
		tempertureText.text = "" + (int)weatherData["current_observation"]["temp_f"].AsFloat + "°";
		locationText.text = "" + (string)weatherData["current_observation"]["display_location"]["full"];
		int type = Array.IndexOf(weatherStrings, (string)weatherData["current_observation"]["weather"]);
		if (type != -1) 
		{
			// An unrecognised condition falls back to index 0, the "Unknown" entry.
			weatherImage.sprite = images[type];
		}
		else
		{
			weatherImage.sprite = images[0];
		}

		// Old entries are destroyed before rebuilding so that repeated refreshes do not stack up.
		foreach(WeatherForecast forecast in weatherForecast)
		{
			Destroy(forecast.gameObject);
		}

		weatherForecast.Clear();

		int numForecast = Mathf.Min (weatherData["hourly_forecast"].Count, 24);

		// With zero or one entries no list is built, though the old list has already been cleared.
		if (numForecast > 1) 
		{
			for (int i = 0;  i < numForecast;  i++) 
			{ 
				int forecastHour = weatherData["hourly_forecast"][i]["FCTTIME"]["hour"].AsInt;

				string forecastTime;
				if(forecastHour == 0)
				{
					forecastTime = "12AM";
				}
				else if(forecastHour == 12)
				{
					forecastTime = "12PM";
				}
				else
				{
					// For example, 15 becomes "3PM" and 9 becomes "9AM".
					forecastTime = forecastHour < 12 ? "" + forecastHour + "AM" : "" + (forecastHour-12) + "PM";
				}

				string forecastTemp = (string)weatherData["hourly_forecast"][i]["temp"]["english"] + "°";

				int forecastType = Array.IndexOf(weatherStrings, (string)weatherData["hourly_forecast"][i]["condition"]);

				forecastType = forecastType == -1 ? 0 : forecastType;

				WeatherForecast newForecast = Instantiate(forecastPrefab).GetComponent<WeatherForecast>();
				newForecast.SetData(forecastTime, forecastTemp, images[forecastType]);
				// Passing false makes the entry take its layout from the content object rather
				// than keep its world position.
				newForecast.transform.SetParent(forecastContent.transform, false);
				weatherForecast.Add(newForecast);
			}
		}
	}
}
