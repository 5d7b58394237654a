/*
 * Rebuilds one row per device each time the list is enabled, or shows a message when the only
 * device is the "invalid" placeholder. Disconnecting asks for confirmation and removes the device
 * and its row on a result of 1. A tap that is not part of a drag is raycast to open the color
 * picker for a color swatch or to show the tapped device.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class DeviceList : MonoBehaviour
{
	public DeviceManager deviceManager; // where device info is stored
	public GameObject devicePrefab;
	public ScrollRect scrollRect;
	public GameObject content;
	public Text noDeviceMessage;

	private List<DeviceInList> list;
	private bool dragging = false;
	/// <summary>
	/// The device waiting on the disconnect confirmation; set by ForgetDevice and read by the
	/// callback.
	/// </summary>
	private Device forgetDevice;
    private UIManager uiManager;
    private NotificationManager notificationManager;

	void Awake()
	{
		list = new List<DeviceInList>();
	}

	// Use this for initialization
	void Start ()
	{
        uiManager       = GameObject.Find("UIManager").GetComponent<UIManager>();
        notificationManager = GameObject.Find("NotificationManager").GetComponent<NotificationManager>();
        scrollRect = GetComponentInParent<ScrollRect>();
	}

	// Call this when the list gets enabled
	void OnEnable()
	{
		// Destroy takes effect later in the frame, but the list is cleared now so the old rows are
		// not touched again.
		foreach (var device in list)
		{
			Destroy(device.gameObject);
		}

		list.Clear();
		List<Device> deviceList = deviceManager.GetDevices();

        // A single device with ID "invalid" is the placeholder for no connected device.
        if (deviceList.Count == 1 && deviceList[0].deviceID == "invalid")
        {
            noDeviceMessage.gameObject.SetActive(true);
        }
        else
        {
            noDeviceMessage.gameObject.SetActive(false);

            int id = 0;
            foreach (var device in deviceList)
            {
                DeviceInList inList = Instantiate(devicePrefab).GetComponent<DeviceInList>();
                inList.device = device;
                // The row's index, later passed to uiManager.ShowDevice, so it matches the
                // device's position in GetDevices at build time.
                inList.deviceID = id;
                inList.nameText.text = "Bite Buddy " + device.idText.text;
                inList.idText.text = "ID: " + device.deviceID;

                Color color = Color.black;
                if (device.deviceID != "invalid")
                {
                    color = deviceManager.GetColor(device);
                    // A fully transparent colour falls back to black, and alpha is forced to 1
                    // below, so the swatch is always opaque.
                    if (color.a == 0)
                    {
                        color = Color.black;
                    }
                }

                inList.pattern.color = new Color(color.r, color.g, color.b, 1.0f);
                inList.pattern.sprite = null;

                inList.transform.SetParent(content.transform, false);
                list.Add(inList);

                id++;
            }
        }
	}

	void OnDisable()
	{
		// Scrolls back to the top so the list opens at its start next time.
		scrollRect.normalizedPosition = new Vector2(0, 1);
	}

	public void UpdateDeviceColor(Device targetDevice, Color color)
	{
		foreach (var device in list)
		{
			if (device.device == targetDevice)
			{
                device.pattern.color = color;
                break;
			}
		}
	}

	public void ForgetDevice(Device device)
	{
		forgetDevice = device;
        notificationManager.Alert("Disconnect?", "Are you sure you want to disconnect this Bite Buddy?", "Yes", "No", ForgetDeviceCallback);
	}

	public void ForgetDeviceCallback(int result)
	{
		// Only result 1 removes the device; the break right after list.Remove keeps the foreach
		// from continuing over the changed list.
		if (result == 1)
		{
			foreach (var device in list)
			{
				if (device.device == forgetDevice)
				{
					deviceManager.RemoveDevice(device.device);
					Destroy(device.gameObject);
					list.Remove(device);
					break;
				}
			}
		}
	}

	public void BeginDrag()
	{
		dragging = true;
	}

	public void EndDrag()
	{
		dragging = false;
	}

	/// <summary>
	/// The drag flag, set by BeginDrag and EndDrag, keeps a scroll from counting as a tap.
	/// </summary>
	public void OnPointerUp()
	{
		if (!dragging)
		{
			PointerEventData pointerData = new PointerEventData (EventSystem.current);
			pointerData.position = Input.mousePosition;

			List<RaycastResult> results = new List<RaycastResult> ();
			EventSystem.current.RaycastAll(pointerData, results);

			// Go through the results and act on each one that allows
			// click selection of the device.
			foreach (var result in results)
			{
				// Every raycast hit is handled, so a tap over objects of several rows can trigger
				// several actions.
				if (result.gameObject.tag == "UIColor")
				{
					DeviceInList devInList = result.gameObject.GetComponentInParent<DeviceInList>();

					if (devInList)
					{
						uiManager.OpenColorPicker(devInList.device);
					}
				}
				else if (result.gameObject.tag != "IgnoreRayCast")
				{                    
					DeviceInList devInList = result.gameObject.GetComponentInParent<DeviceInList>();

					if (devInList)
					{
						uiManager.ShowDevice(devInList.deviceID);
					}
				}
			}
		}
	}
}
