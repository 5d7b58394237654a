/*
 * ChooseColor(index) sends the colour at that index to DeviceManager for targetDevice, then has
 * UIManager hide the picker with the same colour; Start must run first to find both managers by
 * object name.
 */
using UnityEngine;

// Picks a device's pattern colour; black turns the pattern off
public class ColorPicker : MonoBehaviour
{
	public Device targetDevice;
	public Color[] colors = { Color.black, Color.blue, Color.cyan, Color.gray, Color.green,
		Color.magenta, Color.red, Color.white, Color.yellow };

	DeviceManager deviceManager;
	UIManager uiManager;

	void Start()
	{
		deviceManager = GameObject.Find("DeviceManager").GetComponent<DeviceManager>();
		uiManager = GameObject.Find("UIManager").GetComponent<UIManager>();
	}

	public void ChooseColor(int index)
	{
		deviceManager.ChangeColor(targetDevice, colors[index]);
		uiManager.HideColorPicker(colors[index]);
	}
}
