/*
 * Keeps the registry of sensor devices shown in a horizontal scroll view and turns their Bluetooth
 * packets into filtered motion values and fish alerts. Each Device component maps to a DeviceData
 * record in devices, and deviceNames maps the ID string to the same Device, so callbacks that
 * carry only an ID can find it. Start and AddDevice both feed StartDevice, which fills the record,
 * restores the per-device sliders and resizes the scroll snap. Incoming 20-byte packets pass
 * through DecodeGyro, which low-pass filters each sample and calls CheckAlerts, which may notify
 * and pause the device. Colors and slider values are stored in PlayerPrefs, keyed by the device
 * ID.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class DeviceManager : MonoBehaviour
{
   // Public
    public GameObject devicePrefab;
    public Device defaultDevice;
    public ScrollRect deviceScrollRect;
    public GameObject deviceParent;

    // Private
    Dictionary<Device, DeviceData> devices;
    /// <summary>
    /// Second index over the same Device objects, keyed by device ID, for Bluetooth and background
    /// callbacks that carry only an ID string; it must be kept in step with devices on every add
    /// and remove.
    /// </summary>
    Dictionary<string, Device> deviceNames;
    NotificationManager notificationManager;
    UIManager uiManager;
    BluetoothManager bluetoothManager;
    /// <summary>
    /// Serves as both the next label number and the palette index in AddDevice; StartDevice
    /// increments it once per newly registered Device, and AddDevice decrements it when replacing
    /// the placeholder so the replacement reuses that number.
    /// </summary>
    int deviceCount = 1;
    /// <summary>
    /// Palette indexed by deviceCount for devices with no saved color; an index past the last entry
    /// falls back to an invisible white pattern in AddDevice.
    /// </summary>
    Color[]colors = { Color.blue,
                      Color.cyan,
                      Color.gray,
                      Color.green,
                      Color.magenta,
                      Color.red,
                      Color.white,
                      Color.yellow};
    /// <summary>
    /// Inner end points for the threshold marks: StartDevice sets the bite marks to -20 and 20 and
    /// the left fish-on mark to -40, which is where each sits at slider value 0.
    /// </summary>
    const float minBiteLineWidth = 40.0f;
    const float minFishOnLineWidth = 80.0f;
    /// <summary>
    /// Smoothing strength for DecodeGyro: 0.01 / 0.09 gives a factor of about 0.111, so each
    /// filtered value moves roughly 11% of the way toward the newest sample.
    /// </summary>
    private const float AccelerometerUpdateInterval = 1.0f / 100.0f;
    private const float LowPassKernelWidthInSeconds = 0.09f;
    private const float LowPassFilterFactor = AccelerometerUpdateInterval / LowPassKernelWidthInSeconds; // tweakable

    /// <summary>
    /// The dictionaries are built here rather than in Start so they already exist when Start, or a
    /// call from another object, registers a device.
    /// </summary>
    void Awake()
    {
        Application.targetFrameRate = 30;
        devices = new Dictionary<Device, DeviceData>();
        deviceNames = new Dictionary<string, Device>();
    }

    void Start()
    {
        // Collaborators are found by object name, so scene objects with exactly these names must
        // exist or the GetComponent calls throw a null reference.
        notificationManager = GameObject.Find ("NotificationManager").GetComponent<NotificationManager> ();
        uiManager = GameObject.Find("UIManager").GetComponent<UIManager>();
        bluetoothManager = GameObject.Find("BluetoothManager").GetComponent<BluetoothManager>();

        int firstRun = PlayerPrefs.GetInt("FirstRun", 0);
        if (firstRun == 0) {
            PlayerPrefs.SetInt("FirstRun", 1);
        }

        // Devices already placed under the scroll view are registered as disconnected; each takes
        // the next label number before any scanned device arrives.
        Device[] deviceObjects = deviceScrollRect.GetComponentsInChildren<Device>();

        foreach (Device device in deviceObjects) {
            StartDevice(device, false);
        }
    }
    
    // Called when Scan()/ConnectToDevice() finds a device
    public void AddDevice(string deviceID)
    {
        // Search for a device that needs this DeviceID
        bool invalidDevice = false;
        Device newDevice = null;
        // Takes the first record whose Device already has this ID, or the placeholder created with
        // the ID "invalid".
        foreach (KeyValuePair<Device, DeviceData> entry in devices) {
            if (entry.Value.device.deviceID == deviceID || entry.Value.device.deviceID == "invalid") {
                invalidDevice = entry.Value.device.deviceID == "invalid";
                newDevice = entry.Value.device;
                break;
            }
        }

        // Create a new Device if necessary
        if (newDevice == null) {
            // No match: a fresh Device is built from the prefab and registered by StartDevice at
            // the end.
            newDevice = Instantiate(devicePrefab).GetComponent<Device>();
        }
        // Destroy a invalid Device and create a new one if one exists
        else if (invalidDevice) {
            // The placeholder is dropped from both indexes and the counter rolled back, so the
            // replacement Device reuses its label number and palette slot.
            devices.Remove(newDevice);
            deviceNames.Remove (newDevice.deviceID);
            Destroy(newDevice.gameObject);
            deviceCount--;
            newDevice = Instantiate(devicePrefab).GetComponent<Device>();
        }
        else {
            // An ID already on record keeps its existing Device; the code below re-parents it, and
            // StartDevice refreshes its record as connected.
            Debug.Log("AddDevice: No new device " + deviceID);
        }

        newDevice.deviceID = deviceID;

        // Passing false keeps the prefab's local layout instead of preserving its world position
        // under the new parent.
        newDevice.transform.SetParent(deviceParent.transform, false);
        newDevice.gameObject.name = deviceID;

        float red, green, blue, alpha;

        // A saved red component marks a device whose color was stored earlier, here or by
        // ChangeColor; all four components are then read back.
        if (PlayerPrefs.HasKey(newDevice.deviceID + ":PatternColorRed")) {
            red = PlayerPrefs.GetFloat(newDevice.deviceID + ":PatternColorRed", 0.5f);
            green = PlayerPrefs.GetFloat(newDevice.deviceID + ":PatternColorGreen", 0.5f);
            blue = PlayerPrefs.GetFloat(newDevice.deviceID + ":PatternColorBlue", 0.5f);
            alpha = PlayerPrefs.GetFloat(newDevice.deviceID + ":PatternColorAlpha", 0.39f);
        }
        else {
            // Use the color palette
            if (deviceCount < colors.Length) {
                // Example: with deviceCount at 3 the pattern takes Color.green at alpha 0.39; at 8
                // or more the palette is exhausted.
                red = colors[deviceCount].r;
                green = colors[deviceCount].g;
                blue = colors[deviceCount].b;
                alpha = 0.39f;
            }
            // Out of palette colors: white and invisible
            else {
                red = green = blue = 1.0f;
                alpha = 0.0f;
            }

            // Leave the pattern invisible if the device is disconnected.
            if (deviceID == "invalid") {
                alpha = 0.0f;
            }

            // The chosen color is saved at once, so the same ID gets the same color on later runs;
            // the placeholder ID stores its invisible pattern under its own keys.
            PlayerPrefs.SetFloat(newDevice.deviceID + ":PatternColorRed", red);
            PlayerPrefs.SetFloat(newDevice.deviceID + ":PatternColorGreen", green);
            PlayerPrefs.SetFloat(newDevice.deviceID + ":PatternColorBlue", blue);
            PlayerPrefs.SetFloat(newDevice.deviceID + ":PatternColorAlpha", alpha);
        }

        Color patternColor = new Color(red, green, blue, alpha);
        newDevice.camoPattern.color = patternColor;

        // Registers or refreshes the record as connected, which also scrolls the view to this
        // device.
        StartDevice(newDevice, true);
    }

    // Called when Device is destroyed (long press X or Forget Device in settings)
    public void RemoveDevice(Device targetDevice)
    {
        // The Bluetooth side forgets the device before both indexes drop it and its GameObject is
        // destroyed.
        bluetoothManager.ForgetDevice (targetDevice);
        devices.Remove (targetDevice);
        deviceNames.Remove (targetDevice.deviceID);
        Destroy (targetDevice.gameObject);

        // Don't lose the main device
        if (devices.Count == 0) {
            // Will be assigned when the next scan is started
            AddDevice ("invalid");
        }

        // Refreshes the page count after any placeholder was added; with one device left,
        // horizontal scrolling is switched off below.
        ScrollSnap scrollSnap = deviceScrollRect.gameObject.GetComponent<ScrollSnap> ();
        scrollSnap.numItems = devices.Count;

        // Don't allow scrolling with a single device
        if (devices.Count == 1) {
            deviceScrollRect.horizontal = false;
        }
        else {
            deviceScrollRect.horizontal = true;
        }
    }

    /// <summary>
    /// Matches by ID; an unknown ID changes nothing. The Device and its record stay registered, so
    /// a later AddDevice with the same ID reuses them.
    /// </summary>
    public void DisconnectDevice(string deviceID)
    {
        DeviceData deviceData = null;
        foreach (KeyValuePair <Device, DeviceData> entry in devices) {
            if (entry.Value.device.deviceID == deviceID) {
                deviceData = entry.Value;
                break;
            }
        }

        // Forget all state info
        if (deviceData != null) {
            deviceData.isConnected = false;
            deviceData.batteryLevel = 0;
        }
    }

    /// <summary>
    /// Shared registration step for Start and AddDevice: it creates or reuses the DeviceData,
    /// copies the UI references into it, restores saved slider values and updates the scroll
    /// layout. Calling it again for a registered Device refreshes that record without taking a new
    /// label number.
    /// </summary>
    void StartDevice(Device device, bool connected)
    {
        bool newDevice = false;
        DeviceData deviceData;
        // New device
        if (!devices.ContainsKey (device)) {
            newDevice = true;
            deviceData = new DeviceData ();
            devices.Add (device, deviceData);

            // Only the device ID count behind the default device
            device.idText.text = "" + (deviceCount);
            deviceCount++;
        }
        // Get existing deviceData
        else {
            deviceData = devices [device];
        }
        // The ID index is filled only when the ID is missing, so a second Device with the same ID
        // does not replace the first in deviceNames.
        if (!deviceNames.ContainsKey (device.deviceID)) {
            deviceNames.Add (device.deviceID, device);
        }

        deviceData.device = device;
        deviceData.isConnected = connected;

        // Each call starts an empty sample list, so values queued before a reconnect are dropped.
        deviceData.pendingGyroValues = new List<float>();

        deviceData.pauseImage = device.pauseImage;
        deviceData.pauseButton = device.pauseButton;
        deviceData.popup = device.popup;
        deviceData.leftBiteLine = device.leftBiteLine;
        deviceData.rightBiteLine = device.rightBiteLine;
        deviceData.leftFishOnLine = device.leftFishOnLine;
        deviceData.rightFishOnLine = device.rightFishOnLine;

        if (newDevice) {
            // Outer end points are read from the marks' positions only on first registration,
            // while these still hold the prefab layout; later calls would read positions already
            // moved by the sliders.
            deviceData.leftBiteLineMax = device.leftBiteLine.anchoredPosition.x;
            deviceData.rightBiteLineMax = device.rightBiteLine.anchoredPosition.x;
            deviceData.leftFishOnLineMax = device.leftFishOnLine.anchoredPosition.x;
            deviceData.rightFishOnLineMax = device.rightFishOnLine.anchoredPosition.x;
            deviceData.leftBiteLineMin = -minBiteLineWidth / 2.0f;
            deviceData.rightBiteLineMin = minBiteLineWidth / 2.0f;
            deviceData.leftFishOnLineMin = -minFishOnLineWidth / 2.0f;
            deviceData.rightFishOnLineMin = minBiteLineWidth;
        }

        deviceData.sliderBiteLine = device.sliderBiteLine;
        deviceData.sliderFishOnLine = device.sliderFishOnLine;
        deviceData.sliderSensitivity = device.sliderSensitivity;

        // Saved per-ID slider values, defaulting to 0.5 for bite, 0.75 for fish-on and 2.0 for
        // sensitivity; sensitivity scales every decoded sample.
        float fishOnLine = PlayerPrefs.GetFloat(device.deviceID + ":FishOnSlider", 0.75f);
        deviceData.sliderBiteLine.value = PlayerPrefs.GetFloat(device.deviceID + ":BiteLineSlider", 0.5f);
        deviceData.sliderFishOnLine.value = fishOnLine;
        deviceData.sliderSensitivity.value = PlayerPrefs.GetFloat(device.deviceID + ":SensitivitySlider", 2.0f);

        // Use special scrollsnap to tell it how many items it has
        ScrollSnap scrollSnap = deviceScrollRect.gameObject.GetComponent<ScrollSnap> ();
        // The scroll snap's page count follows the record count.
        scrollSnap.numItems = devices.Count;

        // Don't allow scrolling with a single device
        if (devices.Count == 1) {
            deviceScrollRect.horizontal = false;
        }
        else {
            deviceScrollRect.horizontal = true;
        }

        // Only a connected device scrolls itself into view, so the disconnected ones registered in
        // Start leave the view where it is.
        if (connected) {
            ShowDevice(device, true);
        }
    }
	
    void OnApplicationFocus( bool focus ) {
        // Keep processing in the background unless every device is paused.
        if (!AllDevicesPaused()) {
            // While any device is still active, background running is switched on when focus is
            // lost and off when it returns; with every device paused the setting is left
            // unchanged.
            BluetoothLEHardwareInterface.RunInBackground (!focus);
        }

        // Need to save this stuff 
        if(!focus) {
            // PlayerPrefs values set elsewhere in this class are written to disk here, when focus
            // is lost.
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// CheckAlerts ignores a paused device. This and the other devices[device] lookups below throw
    /// KeyNotFoundException for an unregistered Device.
    /// </summary>
    public void Pause(Device device)
    {
        DeviceData deviceData = devices [device];
        deviceData.paused = true;
        deviceData.pauseImage.gameObject.SetActive (true);

    }

    /// <summary>
    /// Also returns true for an empty registry, since the loop then finds no unpaused record.
    /// </summary>
    bool AllDevicesPaused() {
        bool allPaused = true;
        foreach (KeyValuePair <Device, DeviceData> entry in devices) {
            if (entry.Value.paused == false) {
                allPaused = false;
                break;
            }
        }

        return allPaused;
    }

    public void Resume(Device device)
    {
        DeviceData deviceData = devices [device];
        deviceData.paused = false;
        deviceData.pauseImage.gameObject.SetActive (false);
        // Resuming tells the notification side that a fish-on alert may fire again.
        notificationManager.AllowFishOn ();
    }

    /// <summary>
    /// Entry point for an alert raised in the background, identified by ID only; an ID no longer in
    /// deviceNames is ignored.
    /// </summary>
    public void FishOnInBackground (string deviceID) {
        Device device = null;
        if (deviceNames.ContainsKey (deviceID)) {
            device = deviceNames [deviceID];
        }
        // Device may have been forgotten
        if (device != null) {
            StartCoroutine (HandleFishOnInBackground (device));
        }
    }

    IEnumerator HandleFishOnInBackground (Device device) {
        // Brings the device into view, waits half a second so it is drawn, then raises the fish-on
        // alert and pauses the device and its button, as CheckAlerts does.
        uiManager.ShowDevice(device);

        // Let UI render before notifying the user
        yield return new WaitForSeconds(0.5f);
        notificationManager.FishOn(device, true);
        device.pauseButton.Pause ();
        Pause (device);
    }

    public void FadeInDeviceIds() {
        ShowDeviceIds (1);
    }

    public void HideDeviceIds() {
        ShowDeviceIds (2);
    }

    /// <summary>
    /// Forwards the mode to every Device under the scroll view: FadeInDeviceIds passes 1 and
    /// HideDeviceIds passes 2, while ShowDevice passes 0; nothing happens with one device or none.
    /// </summary>
    public void ShowDeviceIds(int mode = 0) {
        // Don't show device IDs for a single device
        if (devices.Count > 1) {
            Device[] deviceObjects = deviceScrollRect.GetComponentsInChildren<Device> ();

            foreach (Device device in deviceObjects) {
                device.ShowId (mode);
            }
        }
    }

    // Show the device at the index in the scroll-rect (starting at the left), or center
    // the currently showing device (-1)
    public void ShowDevice(int deviceIndex, bool smooth = false, bool showIds = true) {

        // Index -1 recenters: the shown device is kept if connected, otherwise the first connected
        // record in dictionary order is used; nothing happens with one device or none connected.
        int ind = deviceIndex;
        // Center the currently shown device
        if (ind == -1) {
            // There's already only one device
            if (devices.Count == 1) {
                return;
            }
            Device shownDevice = GetShownDevice ();
            if (devices [shownDevice].isConnected) {
                // The Device overload finds its child index and calls back here with a real index
                // and smooth scrolling off.
                ShowDevice (shownDevice);
                return;
            }
            else {
                ind = 0;
                foreach (KeyValuePair <Device, DeviceData> entry in devices) {
                    if (entry.Value.isConnected) {
                        break;
                    }
                    ind++;
                }
                // No connected device
                if (ind == devices.Count) {
                    return;
                }
            }
        }

        // Regular layout
        if (!smooth) {
            // Index 0 is set directly because with a single device the divisor below would be
            // zero, making the position NaN.
            if (ind == 0) {
                deviceScrollRect.horizontalNormalizedPosition = 0.0f;
            }
            else {
                // Child index to normalized position: with 3 devices, index 1 gives 1 / 2 = 0.5
                // and index 2 gives 1.0.
                deviceScrollRect.horizontalNormalizedPosition = (float)ind / (devices.Count - 1);
            }
        }
        // Smooth scrolling
        else {
            // Smooth mode hands the index to the scroll snap, which animates there instead of
            // jumping.
            ScrollSnap scrollSnap = deviceScrollRect.GetComponent<ScrollSnap> ();
            scrollSnap.SnapTo (ind);
        }

        if (showIds) {
            ShowDeviceIds (0);
        }
    }

    // Show the target Device (presumably in response to a FishOn)
    public void ShowDevice(Device targetDevice, bool smooth = false) {
        int i = 0;
        // The target's position among the scroll view's Device children becomes the index; a
        // Device not found leaves i at the child count.
        Device[] deviceObjects = deviceScrollRect.GetComponentsInChildren<Device> ();
        foreach (Device device in deviceObjects) {
            if (device == targetDevice) {
                break;
            }
            i++;
        }

        ShowDevice (i, smooth);
    }

    public Device GetShownDevice() {
        
        // Inverse of the mapping in ShowDevice: with 3 devices at position 0.6, (3 - 1) * 0.6 =
        // 1.2 rounds to index 1. The child list must hold as many Devices as the registry.
        int ind = Mathf.RoundToInt ((devices.Count - 1) * deviceScrollRect.horizontalNormalizedPosition);
        Device[] deviceObjects = deviceScrollRect.GetComponentsInChildren<Device> ();

        return deviceObjects [ind];
    }

    public List<Device> GetDevices() {
        // Returns a new list of the keys, so callers can change it without touching the registry.
        List<Device> result = new List<Device> (devices.Keys);
        return result;
    }

    public int GetNumDevices() {
        return devices.Count;
    }

    /// <summary>
    /// Saved under the device ID so AddDevice restores it on the next connection; black is stored
    /// with alpha 0 and so stays invisible.
    /// </summary>
    public void ChangeColor(Device device, Color color) {
        float alpha = 0.39f;

        // There's a black option to turn off the pattern
        if (color == Color.black) {
            alpha = 0.0f;
        }
        device.camoPattern.color = new Color(color.r, color.g, color.b, alpha);

        PlayerPrefs.SetFloat(device.deviceID + ":PatternColorRed", color.r);
        PlayerPrefs.SetFloat(device.deviceID + ":PatternColorGreen", color.g);
        PlayerPrefs.SetFloat(device.deviceID + ":PatternColorBlue", color.b);
        PlayerPrefs.SetFloat(device.deviceID + ":PatternColorAlpha", alpha);
    }

    public void ChangeBiteLine(Slider slider, Device device) {
        if (devices.ContainsKey (device)) {
            DeviceData deviceData = devices[device];

            float value = slider.value;

            // Slide the hash marks
            float x = Mathf.Lerp (deviceData.leftBiteLineMin, deviceData.leftBiteLineMax, value);
            // Each mark is interpolated between the min and max stored in StartDevice: at value
            // 0.5 with a left max of -100, the left mark sits at -60.
            deviceData.leftBiteLine.anchoredPosition = new Vector2(x, deviceData.leftBiteLine.anchoredPosition.y);
            x = Mathf.Lerp (deviceData.rightBiteLineMin, deviceData.rightBiteLineMax, value);
            deviceData.rightBiteLine.anchoredPosition = new Vector2(x, deviceData.rightBiteLine.anchoredPosition.y);

            
            // The two lines cannot overlap (and become wider than they can be)
            if (deviceData.sliderBiteLine.value > deviceData.sliderFishOnLine.value) {
                // Keeps fish-on at or above bite by raising it to the bite value and moving its
                // marks; in ChangeFishOnLine the two values are then equal, so its own check does
                // not call back here.
                deviceData.sliderFishOnLine.value = value;
                ChangeFishOnLine(deviceData.sliderFishOnLine, device);
            }

            PlayerPrefs.SetFloat(device.deviceID + ":BiteLineSlider", deviceData.sliderBiteLine.value);
        }
    }

    public void ChangeFishOnLine(Slider slider, Device device) {
        if (devices.ContainsKey (device)) {
            DeviceData deviceData = devices[device];

            float value = slider.value;
            // Same interpolation as the bite marks, using the fish-on min and max from
            // StartDevice.
            float x = Mathf.Lerp (deviceData.leftFishOnLineMin, deviceData.leftFishOnLineMax, value);
            deviceData.leftFishOnLine.anchoredPosition = new Vector2(x, deviceData.leftFishOnLine.anchoredPosition.y);
            x = Mathf.Lerp (deviceData.rightFishOnLineMin, deviceData.rightFishOnLineMax, value);
            deviceData.rightFishOnLine.anchoredPosition = new Vector2(x, deviceData.rightFishOnLine.anchoredPosition.y);

            // The two lines cannot overlap (and become wider than they can be)
            if (deviceData.sliderFishOnLine.value < deviceData.sliderBiteLine.value) {
                // Mirror of the rule in ChangeBiteLine: lowering fish-on below bite drags the bite
                // slider down to the same value.
                deviceData.sliderBiteLine.value = value;
                ChangeBiteLine(deviceData.sliderBiteLine, device);
            }

            PlayerPrefs.SetFloat(device.deviceID + ":FishOnSlider", deviceData.sliderFishOnLine.value);
        }
    }

    public void ChangeSensitivity(Slider slider, Device device) {
        if (devices.ContainsKey (device)) {
            DeviceData deviceData = devices [device];

            // Saves the registered sensitivity slider's value, which DecodeGyro reads on every
            // sample.
            PlayerPrefs.SetFloat (device.deviceID + ":SensitivitySlider", deviceData.sliderSensitivity.value);
        }
    }

    public void ShowPopup(Device device) {
        if (device != null) {
            device.popup.Show(0.5f);
        }
    }

    public void HidePopup(Device device) {
        if (device != null) {
            device.popup.Hide(0.5f);
        }
    }

    public bool IsConnected(Device device) {
        DeviceData deviceData = devices[device];
        return deviceData.isConnected;
    }

    public bool IsPaused(Device device) {
        DeviceData deviceData = devices[device];
        return deviceData.paused;
    }

    public int GetBatteryLevel(Device device) {
        DeviceData deviceData = devices[device];
        return deviceData.batteryLevel;
    }

    public Color GetColor(Device device) {
        return device.camoPattern.color;
    }

    public float GetFishOnThreshold(Device device) {
        DeviceData deviceData = devices[device];
        // A slider value below 0.1 counts as 0.1, then 0.05 is subtracted: fish-on at 0.75 alerts
        // at a filtered value of 0.70, and no threshold falls below 0.05.
        float result = deviceData.sliderFishOnLine.value < 0.1 ? 0.1f : deviceData.sliderFishOnLine.value;
        result -= 0.05f;
        return result;
    }

    public float GetFishBiteThreshold(Device device) {
        DeviceData deviceData = devices[device];
        // Same mapping for the bite slider: the default 0.5 gives 0.45.
        float result = deviceData.sliderBiteLine.value < 0.1 ? 0.1f : deviceData.sliderBiteLine.value;
        result -= 0.05f;
        return result;
    }

    public float GetSensitivity(Device device) {
        DeviceData deviceData = devices[device];
        return deviceData.sliderSensitivity.value;
    }

    /// <summary>
    /// Returns the same list that BluetoothProcessCharacteristic appends to, so a caller that
    /// clears it empties the queue.
    /// </summary>
    public List<float> GetPendingGyroValues(Device device) {
        DeviceData deviceData = devices[device];
        return deviceData.pendingGyroValues;
    }

    public void BluetoothProcessCharacteristic(string name, byte[] data) {
        // The characteristic name is the device ID; an ID not in deviceNames throws
        // KeyNotFoundException.
        Device device = deviceNames [name];
        DeviceData deviceData = devices [device];

        // Process gyroscope data
        if (data.Length == 20) {
            // "Decode"
            deviceData.pendingGyroValues.Add(DecodeGyro(device, data [1], data [2]));
            // The nine pairs start at bytes 1, 3 and so on through 17; bytes 0 and 19 are not
            // read. Each pair is filtered and checked for alerts in turn, so one packet can pause
            // the device partway through.
            deviceData.pendingGyroValues.Add(DecodeGyro(device, data [3], data [4]));
            deviceData.pendingGyroValues.Add(DecodeGyro(device, data [5], data [6]));

            deviceData.pendingGyroValues.Add(DecodeGyro(device, data [7], data [8]));
            deviceData.pendingGyroValues.Add(DecodeGyro(device, data [9], data [10]));
            deviceData.pendingGyroValues.Add(DecodeGyro(device, data [11], data [12]));

            deviceData.pendingGyroValues.Add(DecodeGyro(device, data [13], data [14]));
            deviceData.pendingGyroValues.Add(DecodeGyro(device, data [15], data [16]));
            deviceData.pendingGyroValues.Add(DecodeGyro(device, data [17], data [18]));
        }
        // Process other data
        else if (data.Length == 6 && data[0] == 0x42 && data[5] == 0x0d) {
            // A 6-byte packet with the checked first and last bytes carries the battery level in
            // byte 1; packets of any other shape are ignored.
            deviceData.batteryLevel = data [1];
        }
    }

    void CheckAlerts(Device device, float value) {
        DeviceData deviceData = devices[device];

        // Ignore alerts while paused
        if (!deviceData.paused) {
            float fishOnThreshold = GetFishOnThreshold(device);
            float fishBite = GetFishBiteThreshold(device);

            // The fish-on test comes first, so a value past both thresholds gives only the fish-on
            // alert, which pauses the device until Resume.
            if (Mathf.Abs(value) >= fishOnThreshold) {
                notificationManager.FishOn(device, false);
                deviceData.pauseButton.Pause();
                Pause(device);
            }
            else if (Mathf.Abs(value) >= fishBite) {
                notificationManager.FishBite(device);    
            }
        }
    }

    float DecodeGyro(Device device, byte a, byte b) {
        DeviceData deviceData = devices [device];

        // Two bytes form an unsigned 16-bit value with a as the high byte, and values above 32767
        // become negative: 0xFF, 0x38 gives 65336, then -200.
        float result = (a << 8) + b;
        result = result > 32767 ? result - 65536 : result;
        // -200 * 0.0001875 * 2.0 = -0.075, which the dead zone below turns into 0; 0x10, 0x00
        // gives 4096, then 1.536 at sensitivity 2.0, clamped to 1.0.
        result = result * 0.0001875f * deviceData.sliderSensitivity.value;
        result = Mathf.Max(result, -1.0f);
        result = Mathf.Min(result, 1.0f);

        // You can lift it, even though it's not supposed to...
        // ... and trigger alert movements
         result = (result < 0.1f && result > -0.1f) ? 0.0f : result;

        // Low-pass filter values
        deviceData.lowPassValue = Mathf.Lerp(deviceData.lowPassValue, result, LowPassFilterFactor);

        // Alerts use the smoothed value: from rest, one sample of 1.0 moves the filter only to
        // about 0.111, below the default thresholds.
        CheckAlerts(device, deviceData.lowPassValue);

        return deviceData.lowPassValue;
    }

    /// <summary>
    /// Returns the last filtered value without decoding or checking alerts.
    /// </summary>
    public float GetGyroPadding(Device device) {
        DeviceData deviceData = devices[device];
        return deviceData.lowPassValue;
    }
}
