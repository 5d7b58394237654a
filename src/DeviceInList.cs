/*
 * One row in the device list; forgetting hands its device to the nearest DeviceList above it.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeviceInList : MonoBehaviour
{
	public Device device;
	public int deviceID;
	public Text nameText;
	public Text idText;
    public Image pattern;

    public void ForgetDevice()
	{
		DeviceList list = GetComponentInParent<DeviceList>();
		list.ForgetDevice(device);
	}
}
