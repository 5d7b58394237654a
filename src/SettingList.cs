/*
 * Ties the settings panel to one device: on enable it finds the managers by object name and takes
 * the shown device, then SetDevice stores it, paints the swatch and refreshes the alert rows,
 * which build their saved-value keys from this list's device.
 */
using UnityEngine;
using UnityEngine.UI;

// The settings of one device: its colour swatch and its alert rows
public class SettingList : MonoBehaviour
{
	public Image colorSwatch;
	public Device device;

	DeviceManager deviceManager;
	UIManager uiManager;

	void OnEnable()
	{
		deviceManager = GameObject.Find("DeviceManager").GetComponent<DeviceManager>();
		uiManager = GameObject.Find("UIManager").GetComponent<UIManager>();
		SetDevice(deviceManager.GetShownDevice());
	}

	public void SetDevice(Device newDevice)
	{
		device = newDevice;

		Color color = deviceManager.GetColor(device);
		// A fully transparent colour is shown as black.
		UpdateDeviceColor(color.a == 0 ? Color.black : color);

		foreach (SettingAlert alert in GetComponentsInChildren<SettingAlert>())
		{
			alert.Refresh();
		}
	}

	public void UpdateDeviceColor(Color color)
	{
		colorSwatch.color = new Color(color.r, color.g, color.b, 1.0f);
	}

	public void ChangeColor()
	{
		uiManager.OpenColorPicker(device);
	}
}
