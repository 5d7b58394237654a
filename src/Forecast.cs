/*
 * Fills a fishing forecast panel for the current location: three activity bars plus moon and
 * daylight times from one web service, and today's high and low tides from another. Update starts
 * the GetForecastData coroutine on the first frame, after the location manager finishes a poll,
 * and after the component is disabled and updates again. The coroutine waits for each reply in
 * turn, writes the text fields and resizes each bar by moving its top anchor within the range
 * recorded in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

public class Forecast : MonoBehaviour {
    // Public
    public Image graphMorning;
    public Text graphMorningText;
    public Image graphAfternoon;
    public Text graphAfternoonText;
    public Image graphDusk;
    public Text graphDuskText;
    public Text moonOverheadText;
    public Text moonUnderfooText;
    public Text morningTide0Text;
    public Text morningTide1Text;
    public Text eveningTide0Text;
    public Text eveningTide1Text;
    public Text firstLightText;
    public Text lastLightText;
    public Text locationText;

    // Primetime
    const string primetimeID = "YOUR_PRIMETIME_UID";
    /// <summary>
    /// Bottom and top anchor heights of each bar as laid out; each bar's top anchor is later placed
    /// inside its range.
    /// </summary>
    Vector2 graphMorningRange;
    Vector2 graphAfternoonRange;
    Vector2 graphDuskRange;
    RectTransform graphMorningTransform;
    RectTransform graphAfternoonTransform;
    RectTransform graphDuskTransform;
    const string urlBase = "http://www.usprimetimes.com/cgi-bin/drs?strict=y&uid=YOUR_PRIMETIME_UID";
    const string tideUrl = "http://api.wunderground.com/api/YOUR_WUNDERGROUND_API_KEY/tide";

    // Location
    LocationManager locationManager;
    bool refreshForecast = true;
    bool newLocation;

	// Use this for initialization
	void Start () {
        graphMorningTransform = graphMorning.GetComponent<RectTransform>();
        graphAfternoonTransform = graphAfternoon.GetComponent<RectTransform>();
        graphDuskTransform = graphDusk.GetComponent<RectTransform>();
        graphMorningRange = new Vector2(graphMorningTransform.anchorMin.y, graphMorningTransform.anchorMax.y);
        graphAfternoonRange = new Vector2(graphAfternoonTransform.anchorMin.y, graphAfternoonTransform.anchorMax.y);
        graphDuskRange = new Vector2(graphDuskTransform.anchorMin.y, graphDuskTransform.anchorMax.y);
        locationManager = GameObject.Find ("LocationManager").GetComponent<LocationManager> ();
	}
	
	// Update is called once per frame
	void Update () {
        // The flag is cleared right after starting, so one request runs per refresh.
        if (refreshForecast) {
            StartCoroutine ("GetForecastData");
            refreshForecast = false;
        }
        // While the location manager polls, a pending refresh is noted; on the first frame after
        // polling stops, the forecast is fetched for the new location.
        if (locationManager.Polling ()) {
            newLocation = true;
        }
        else if (newLocation) {
            newLocation = false;
            refreshForecast = true;
        }
	}

    /// <summary>
    /// A disabled panel fetches the forecast again on its next update.
    /// </summary>
    void OnDisable() {
        refreshForecast = true;
    }

    IEnumerator GetForecastData() {
        // Don't bother updating until location data is available
        if (!locationManager.GPSValid() && !locationManager.LocalValid()) {
            yield break;
        }

        // Location names use underscores for spaces, so these are replaced before display.
        locationText.text = locationManager.City().Replace("_", " ") + ", " + locationManager.State();

        // Fishing data
        // http://primetimeangler.com/api.php
        WWW www = new WWW(urlBase + "&zip=" + locationManager.Zipcode());
        // The fishing service is queried by ZIP code, and the coroutine resumes once the reply is
        // in.
        yield return www;

        // A failed or empty reply reads as one without data: No Data and zero scores.
        JSONNode fishingData = JSON.Parse(www.text) ?? JSON.Parse("[{}]");

        moonOverheadText.text = fishingData[0]["moonoverhead"];
        moonUnderfooText.text = fishingData[0]["moonunderfoot"];
        firstLightText.text = fishingData[0]["sunrise"];
        lastLightText.text = fishingData[0]["sunset"];

        // There's nothing to show
        moonOverheadText.text =  moonOverheadText.text == String.Empty ? "No Data" : moonOverheadText.text;
        moonUnderfooText.text = moonUnderfooText.text == String.Empty ? "No Data" : moonUnderfooText.text;
        firstLightText.text = firstLightText.text == String.Empty ? "No Data" : firstLightText.text;
        lastLightText.text = lastLightText.text == String.Empty ? "No Data" : lastLightText.text;

        // Scores are shown as whole numbers and reused below as percentages of the bar height.
        graphMorningText.text = fishingData[0]["mornscore"].AsInt.ToString();
        graphAfternoonText.text = fishingData[0]["afterscore"].AsInt.ToString();
        graphDuskText.text = fishingData[0]["duskscore"].AsInt.ToString();

        // Percent to fraction with a floor of 0.01, so a zero score still draws a sliver: 65 gives
        // 0.65 and 0 gives 0.01.
        float morningGraphicScore = Mathf.Max(fishingData[0]["mornscore"].AsInt / 100.0f, 0.01f);
        float afternoonGraphicScore = Mathf.Max(fishingData[0]["afterscore"].AsInt / 100.0f, 0.01f);
        float duskGraphicScore = Mathf.Max(fishingData[0]["duskscore"].AsInt / 100.0f, 0.01f);

        // Graph score 3 levels
        float y;
        // Bar top is bottom plus span times fraction: with a range of 0.1 to 0.9 and a fraction of
        // 0.65, the top sits at 0.62.
        y = graphMorningRange.x + (graphMorningRange.y - graphMorningRange.x) * morningGraphicScore;
        graphMorningTransform.anchorMax = new Vector2(graphMorningTransform.anchorMax.x, y);

        y = graphAfternoonRange.x + (graphAfternoonRange.y - graphAfternoonRange.x) * afternoonGraphicScore;
        graphAfternoonTransform.anchorMax = new Vector2(graphAfternoonTransform.anchorMax.x, y);

        y = graphDuskRange.x + (graphDuskRange.y - graphDuskRange.x) * duskGraphicScore;
        graphDuskTransform.anchorMax = new Vector2(graphDuskTransform.anchorMax.x, y);


        // Tide data
        // www.wunderground.com/weather/api/d/docs?d=data/tidetable&MR=1
        string url = tideUrl + "_" + DateTime.Now.ToString("yyyyMMdd") + "/q/" 
                           + locationManager.Zipcode() + ".json";

        // The tide request names today's date in yyyyMMdd form and the ZIP code in its path.
        www = new WWW(url);
		yield return www;

        // An unparseable reply becomes an empty object whose tide summary has no entries, leaving
        // No Data in the first morning and evening slots.
        JSONNode tideData = JSON.Parse(www.text) ?? JSON.Parse("{}"); 
        
        string morningTide0 = "No Data";
        string morningTide1 = string.Empty;
        string eveningTide0 = "No Data";
        string eveningTide1 = string.Empty;
        List<string> morningTides = new List<string>();
        List<string> eveningTides = new List<string>();

        JSONNode tide = tideData["tide"]["tideSummary"];

        if (tide.Count > 0) {
            // The first entry's day counts as today; entries for other days, or ones that are not
            // high or low tides, are skipped.
            int today = tide[0]["date"]["mday"].AsInt;

            for (int i = 0; i < tide.Count; i++) {
                string tideType = tide[i]["data"]["type"];
                if (tide[i]["date"]["mday"].AsInt == today && (tideType == "Low Tide" || tideType == "High Tide")) {   
                    string timeString = tideType == "Low Tide" ? "L " : "H ";

                    int hour = tide [i] ["date"] ["hour"].AsInt;
                    int min = tide [i] ["date"] ["min"].AsInt;

                    // A 12-hour label: hour 0 shows 12 AM, and hour 13 with minute 5 shows 1:05
                    // PM, after an L or H prefix.
                    timeString += (hour % 12 == 0 ? 12 : hour % 12);
                    timeString += ":" + (min < 10 ? "0" + min : "" + min);
                    timeString += (hour > 11 ? " PM" : " AM");

                    // Only hours after 12 count as evening, so a tide at 12:30 joins the morning
                    // list while labeled PM.
                    if (hour > 12) {
                        eveningTides.Add (timeString);
                    }
                    else {
                        morningTides.Add (timeString);
                    }
                }
            }

            // Slot 0 shows the last tide in each list and slot 1 the one before it; an empty list
            // leaves both slots blank rather than No Data.
            morningTide0 = morningTides.Count < 1 ? string.Empty : morningTides[morningTides.Count - 1];
            morningTide1 = morningTides.Count < 2 ? string.Empty : morningTides[morningTides.Count - 2];
            eveningTide0 = eveningTides.Count < 1 ? string.Empty : eveningTides[eveningTides.Count - 1];
            eveningTide1 = eveningTides.Count < 2 ? string.Empty : eveningTides[eveningTides.Count - 2];
        }

        morningTide0Text.text = morningTide0;
        morningTide1Text.text = morningTide1;
        eveningTide0Text.text = eveningTide0;
        eveningTide1Text.text = eveningTide1;
	}
}
