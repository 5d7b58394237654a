using UnityEngine;
using UnityEngine.UI;

// The pause button of a device panel
public class ButtonPause : MonoBehaviour
{
	public Text label;

	DeviceManager deviceManager;
	Device device;

	void Start()
	{
		deviceManager = GameObject.Find("DeviceManager").GetComponent<DeviceManager>();
		device = GetComponentInParent<Device>();
	}

	void Update()
	{
		// The device may also be resumed elsewhere (an alert answered NO)
		label.text = deviceManager.IsPaused(device) ? "Resume" : "Pause";
	}

	// Shows the paused state; DeviceManager pauses the device itself
	public void Pause()
	{
		label.text = "Resume";
	}

	public void Toggle()
	{
		if (deviceManager.IsPaused(device))
		{
			deviceManager.Resume(device);
			label.text = "Pause";
		}
		else
		{
			deviceManager.Pause(device);
			Pause();
		}
	}
}
