// Stand-in for the Bluetooth LE plug-in and the rod sensor on its other side. The host plays the
// sensor: Appear (it advertises), Send (a notification packet), Drop (it goes out of range).
using System;
using System.Collections.Generic;

public static class BluetoothLEHardwareInterface
{
	/// <summary>The one service and notify characteristic that the sensor offers.</summary>
	public const string SensorService = "FFE0", SensorCharacteristic = "FFE1";

	class Link
	{
		public Action<string> disconnect;
		public Action<string, string, byte[]> notify;
	}

	static readonly HashSet<string> inRange = new HashSet<string>();
	static readonly Dictionary<string, Link> links = new Dictionary<string, Link>();
	static Action<string, string> scanning;

	public static void Reset()
	{
		inRange.Clear();
		links.Clear();
		scanning = null;
	}

	/// <summary>
	/// Here action runs at once and errorAction is never called, whatever the role flags; the
	/// plug-in itself reports readiness or errors from the native Bluetooth stack.
	/// </summary>
	public static void Initialize(bool asCentral, bool asPeripheral, Action action, Action<string> errorAction) => action?.Invoke();

	public static void ScanForPeripheralsWithServices(string[] serviceUUIDs, Action<string, string> action)
	{
		scanning = action;
		foreach (string address in new List<string>(inRange)) action?.Invoke(address, "Sensor");
	}

	public static void StopScan() => scanning = null;

	public static void ConnectToPeripheral(string address, Action<string> connectAction, Action<string, string> serviceAction,
		Action<string, string, string> characteristicAction, Action<string> disconnectAction)
	{
		if (!inRange.Contains(address) || links.ContainsKey(address)) return;
		links[address] = new Link { disconnect = disconnectAction };
		connectAction?.Invoke(address);
		serviceAction?.Invoke(address, SensorService);
		characteristicAction?.Invoke(address, SensorService, SensorCharacteristic);
	}

	public static void SubscribeCharacteristicWithDeviceAddress(string address, string service, string characteristic,
		Action<string, string> notificationAction, Action<string, string, byte[]> action)
	{
		if (links.TryGetValue(address, out Link link) && service == SensorService && characteristic == SensorCharacteristic)
		{
			link.notify = action;
			notificationAction?.Invoke(address, characteristic);
		}
	}

	public static void DisconnectPeripheral(string address, Action<string> action)
	{
		links.Remove(address);
		action?.Invoke(address);
	}

	public static void RunInBackground(bool run) => UnityEngine.EngineHost.Say(run ? "Bluetooth keeps running in the background" : "Bluetooth runs in the foreground");

	// The sensor's side, fed by the host.

	public static void Appear(string address)
	{
		inRange.Add(address);
		scanning?.Invoke(address, "Sensor");
	}

	public static void Send(string address, byte[] packet)
	{
		if (links.TryGetValue(address, out Link link)) link.notify?.Invoke(address, SensorCharacteristic, packet);
	}

	public static void Drop(string address)
	{
		inRange.Remove(address);
		if (links.Remove(address, out Link link)) link.disconnect?.Invoke(address);
	}
}
