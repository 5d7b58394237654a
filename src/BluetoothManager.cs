using UnityEngine;
using System.Collections.Generic;

// Finds the sensors over BLE, connects them and passes their packets to the DeviceManager
public class BluetoothManager : MonoBehaviour
{
	// The sensor's notify characteristic
	const string serviceUUID = "FFE0";
	const string characteristicUUID = "FFE1";

	DeviceManager deviceManager;
	List<string> connected = new List<string>();
	List<string> forgotten = new List<string>();

	void Start()
	{
		deviceManager = GameObject.Find("DeviceManager").GetComponent<DeviceManager>();
		BluetoothLEHardwareInterface.Initialize(true, false, Scan, error => Debug.Log("Bluetooth: " + error));
	}

	// A new scan may take back the devices that were forgotten
	public void Scan()
	{
		forgotten.Clear();
		BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(null, (address, name) =>
		{
			if (!connected.Contains(address) && !forgotten.Contains(address))
			{
				ConnectToDevice(address);
			}
		});
	}

	public void ConnectToDevice(string address)
	{
		connected.Add(address);
		BluetoothLEHardwareInterface.ConnectToPeripheral(address,
			device => deviceManager.AddDevice(device),
			null,
			(device, service, characteristic) =>
			{
				if (service.ToUpper() == serviceUUID && characteristic.ToUpper() == characteristicUUID)
				{
					BluetoothLEHardwareInterface.SubscribeCharacteristicWithDeviceAddress(device, service, characteristic, null,
						(sender, ch, bytes) => deviceManager.BluetoothProcessCharacteristic(sender, bytes));
				}
			},
			device =>
			{
				// Dropped: it is connected again when it reappears
				connected.Remove(device);
				deviceManager.DisconnectDevice(device);
			});
	}

	public void ForgetDevice(Device device)
	{
		BluetoothLEHardwareInterface.DisconnectPeripheral(device.deviceID, null);
		forgotten.Add(device.deviceID);
		connected.Remove(device.deviceID);
	}
}
