using UnityEngine;
using System.Collections;
using System.Globalization;
using SimpleJSON;

// Knows the place for weather and forecast: the GPS one, or one set by hand with a zip code
public class LocationManager : MonoBehaviour
{
	const string lookupUrl = "http://api.wunderground.com/api/YOUR_API_KEY/geolookup/q/";
	const float gpsTimeout = 20.0f;

	bool polling;
	bool gpsValid;
	string gpsCity = string.Empty;
	string gpsState = string.Empty;
	string gpsZip = string.Empty;

	void Start()
	{
		// A place set by hand is kept until the GPS is used again
		if (!LocalValid())
		{
			Refresh();
		}
	}

	public void Refresh()
	{
		polling = true;
		StartCoroutine(PollGPS());
	}

	public void SetLocation(string zipcode)
	{
		polling = true;
		StartCoroutine(Lookup(zipcode, false));
	}

	public bool Polling()
	{
		return polling;
	}

	public bool GPSValid()
	{
		return gpsValid;
	}

	public bool LocalValid()
	{
		return PlayerPrefs.HasKey("LocalZip");
	}

	public string City()
	{
		return Place("LocalCity", gpsCity);
	}

	public string State()
	{
		return Place("LocalState", gpsState);
	}

	public string Zipcode()
	{
		return Place("LocalZip", gpsZip);
	}

	// The hand-set place if any, else the GPS one
	string Place(string key, string gps)
	{
		return (LocalValid() ? PlayerPrefs.GetString(key, string.Empty) : gps).Replace(' ', '_');
	}

	IEnumerator PollGPS()
	{
		Input.location.Start();

		float waited = 0;
		while (Input.location.status == LocationServiceStatus.Initializing && waited < gpsTimeout)
		{
			yield return new WaitForSeconds(0.5f);
			waited += 0.5f;
		}

		if (Input.location.status == LocationServiceStatus.Running)
		{
			LocationInfo data = Input.location.lastData;
			Input.location.Stop();
			yield return StartCoroutine(Lookup(data.latitude.ToString(CultureInfo.InvariantCulture) + ","
				+ data.longitude.ToString(CultureInfo.InvariantCulture), true));
		}
		else
		{
			Input.location.Stop();
			gpsValid = false;
		}

		polling = false;
	}

	// Looks a position or zip code up; an unknown place changes nothing
	IEnumerator Lookup(string query, bool gps)
	{
		WWW www = new WWW(lookupUrl + query + ".json");
		yield return www;

		JSONNode location = (JSON.Parse(www.text) ?? JSON.Parse("{}"))["location"];
		if (location != null)
		{
			if (gps)
			{
				gpsCity = location["city"];
				gpsState = location["state"];
				gpsZip = location["zip"];
				gpsValid = true;
				PlayerPrefs.DeleteKey("LocalCity");
				PlayerPrefs.DeleteKey("LocalState");
				PlayerPrefs.DeleteKey("LocalZip");
			}
			else
			{
				PlayerPrefs.SetString("LocalCity", location["city"]);
				PlayerPrefs.SetString("LocalState", location["state"]);
				PlayerPrefs.SetString("LocalZip", location["zip"]);
			}
		}

		polling = false;
	}
}
