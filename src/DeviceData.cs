/*
 * Holds one device's UI widgets, line-marker bounds and runtime status as public fields with no
 * methods, so other code reads and writes them directly.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class DeviceData
{
    public Device device;

    public Slider sliderBiteLine;
    public Slider sliderFishOnLine;
    public Slider sliderSensitivity;
    public Image pauseImage;

    public RectTransform leftBiteLine;
    public RectTransform rightBiteLine;
    public RectTransform leftFishOnLine;
    public RectTransform rightFishOnLine;
    public ButtonPause pauseButton;
    public DevicePopup popup;

    public float leftBiteLineMin;
    public float rightBiteLineMin;
    public float leftFishOnLineMin;
    public float rightFishOnLineMin;
    public float leftBiteLineMax;
    public float rightBiteLineMax;
    public float leftFishOnLineMax;
    public float rightFishOnLineMax;

    public bool isConnected = false;
    public bool paused;
    public int batteryLevel = 0;
    /// <summary>
    /// This field has no initialiser, so it stays null until other code assigns a list, and
    /// anything adding to it first must check for that.
    /// </summary>
    public List<float> pendingGyroValues;
    public float lowPassValue = 0f;
}
