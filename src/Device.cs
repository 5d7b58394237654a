/*
 * Draws a scrolling line graph of one device's gyro readings into a 128×256 texture and fades the
 * device's ID label. Each frame Update drains pending readings from DeviceManager into a circular
 * buffer. If none arrived, it pads the buffer with the manager's padding value at one sample per
 * 1/64 s of frame time. It then redraws the whole texture whenever the device view is visible.
 * Slider and weather handlers pass straight through to DeviceManager and UIManager.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class Device : MonoBehaviour
{
	const int waveWidth = 128;
	const int waveHeight = 256;
	/// <summary>
	/// One sample per 1/64 s: a 1/30 s frame pads Mathf.RoundToInt(2.13) = 2 samples.
	/// </summary>
	const float timeBetweenReads = 0.015625f;
	const float timeToFadeId = 1.5f;

    public Image graphImage;
    public Image pauseImage;
    public Slider sliderBiteLine;
	public Slider sliderFishOnLine;
	public Slider sliderSensitivity;
	public RectTransform leftBiteLine;
	public RectTransform rightBiteLine;
	public RectTransform leftFishOnLine;
	public RectTransform rightFishOnLine;
    public ButtonPause pauseButton;
    public Image camoPattern;
    public Text idText;
    public DevicePopup popup;

	public string deviceID = "invalid";

	// private components
	private DeviceManager deviceManager;
    private UIManager uiManager;
    private Texture2D waveformTexture;
    /// <summary>
    /// Ring buffer of waveHeight samples in the range 0..1, one per texture row; start indexes the
    /// newest sample and moves backwards as samples arrive.
    /// </summary>
    private float[] gyroValues;
	private Color[] blank;
	private Color[] graph;
    /// <summary>
    /// Modes 0 and 2 fade the ID out over timeToFadeId seconds; any other value eases it towards
    /// opaque.
    /// </summary>
    private int fadeIdsMode = 0;
    /// <summary>
    /// Starting at timeToFadeId means the label begins clear, with no fade in progress.
    /// </summary>
    private float timeFadingId = timeToFadeId;

	int start = 0;

	// Use this for initialization
	void Awake ()
	{
		idText.color = new Color(1.0f, 1.0f, 1.0f, 0f);
		deviceManager = GameObject.Find("DeviceManager").GetComponent<DeviceManager>();
        uiManager = GameObject.Find("UIManager").GetComponent<UIManager>();
	}

	// Use this for initialization
	void Start()
	{		
		gyroValues = new float[waveHeight];

		for (int i = 0; i < gyroValues.Length; i++)
		{
			gyroValues[i] = 0.5f;
		}

		waveformTexture = new Texture2D(waveWidth, waveHeight, TextureFormat.ARGB32, false);

		graphImage.sprite = Sprite.Create(waveformTexture, new Rect(0, 0, waveWidth, waveHeight), Vector2.zero);

		blank = new Color[waveWidth * waveHeight];
		for (int i = 0; i < (waveWidth * waveHeight); i++)
		{
			blank[i] = Color.black;
		}

		graph = new Color[waveWidth * waveHeight];
	}

	// Update is called once per frame
	void Update()
    {
        if (fadeIdsMode == 0 || fadeIdsMode == 2)
        {
            if (timeFadingId < timeToFadeId)
            {
                timeFadingId += Time.deltaTime;
                // Alpha falls linearly from 1 to 0, so 0.75 s into the 1.5 s fade gives 0.5.
                float value = Mathf.Lerp(1.0f, 0.0f, timeFadingId / timeToFadeId);
                idText.color = new Color(1.0f, 1.0f, 1.0f, value);
            }
            else
            {
                idText.color = Color.clear;
            }
        }
        else
        {
            // Moves alpha a frame-time fraction of the remaining way to 1, so it eases toward
            // opaque rather than reaching it in a fixed time.
            float value = Mathf.Lerp(idText.color.a, 1.0f, Time.deltaTime);
            idText.color = new Color(1.0f, 1.0f, 1.0f, value);
        }

		if (deviceManager.IsPaused(this))
		{
			return;
		}

		// update gyro values

		List<float> pending = deviceManager.GetPendingGyroValues(this);

		if (pending.Count > 0)
		{
			while (pending.Count > 0)
			{
				// Steps start back one slot, wrapping 0 to 255, so the newest sample always sits
				// at start.
				start = start == 0 ? waveHeight - 1 : start - 1;

				// Maps a reading in -1..1 to 0..1, so -0.5 becomes 0.25; values outside that range
				// are clamped.
				gyroValues[start] = (pending[0] + 1.0f) * 0.5f; // convert to 0 to 1
				gyroValues[start] = Mathf.Max(gyroValues[start], 0.0f);
				gyroValues[start] = Mathf.Min(gyroValues[start], 1.0f);

				pending.RemoveAt(0);
			}
		}
		else
		{
			int count = Mathf.RoundToInt(Time.deltaTime / timeBetweenReads);
			float toUse = (deviceManager.GetGyroPadding(this) + 1.0f) * 0.5f; // convert to 0 to 1

			for (int i = 0; i < count; i++)
			{
				start = start == 0 ? waveHeight - 1 : start - 1;
				gyroValues[start] = toUse;
			}
		}

		// draw graph

		if (uiManager.IsDeviceVisible())
		{
			// Clears to black by copying the prebuilt blank array rather than filling each pixel.
			System.Array.Copy(blank, graph, blank.Length);

			// The previous point starts in the top row's middle column, so the first segment runs
			// along the top row from the centre to the newest sample.
			int _x = waveWidth / 2;
			int _y = waveHeight - 1;

			int s = start;

			for (int y = waveHeight - 1; y >= 0; y--)
			{
				// The top row shows the newest sample and each lower row an older one; x is the
				// value × 127, so 0.5 gives column 63.
				int x = (int)(gyroValues[s] * (waveWidth - 1));

				graph[(y * waveWidth) + x] = Color.green;

				float diffX = _x - x;
				float diffY = _y - y;
				float invDiffX = 1.0f / diffX;

				// Joins this point to the previous one by stepping a column at a time and
				// interpolating the row; when x equals _x the loop never runs, so the infinite
				// invDiffX is never used.
				for (int _xOffset = x; _xOffset != _x; _xOffset += (x < _x) ? 1 : -1)
				{
					int _yOffset = Mathf.RoundToInt(y + (diffY * (_xOffset - x) * invDiffX));

					graph[(_yOffset * waveWidth) + _xOffset] = Color.green;
				}

				_x = x;
				_y = y;
				s = (s == (waveHeight - 1)) ? 0 : (s + 1);
			}
						
			// Apply uploads the pixels; without it the SetPixels change would not be shown.
			waveformTexture.SetPixels(graph);
			waveformTexture.Apply();
		}
	}

	public void ChangeBiteLine(Slider slider)
	{
		deviceManager.ChangeBiteLine(slider, this);
	}

	public void ChangeFishOnLine(Slider slider)
	{
		deviceManager.ChangeFishOnLine(slider, this);
	}

	public void ChangeSensitivity(Slider slider)
	{
		deviceManager.ChangeSensitivity(slider, this);
	}

    /// <summary>
    /// Mode 0 shows the label in full white and restarts the fade; mode 2 only restarts the timer,
    /// so Update jumps alpha back near 1 and fades again.
    /// </summary>
    public void ShowId(int mode)
    {
        fadeIdsMode = mode;
        
        if (mode == 0) // reset the timer and set to white
        {
            idText.color = Color.white;
            timeFadingId = 0;
        }
        else if (mode == 2)
        {
            timeFadingId = 0;
        }
    }

    public void OpenWeather()
    {
        uiManager.OpenWeather();
    }

    public void OpenForecast()
    {
        uiManager.OpenForecast();
    }
}
