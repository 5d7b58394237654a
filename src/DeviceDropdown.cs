/*
 * Fills a dropdown with one numbered entry per device each time it is enabled and selects the
 * device currently shown; a change picks the device handed to the settings list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DeviceDropdown : MonoBehaviour
{
    public SettingList settingsList;
    public Dropdown dropdown;
    public DeviceManager deviceManager;

    List<Device> devices;
    /// <summary>
    /// Index of the device currently chosen; used to undo a pick of the blank entry and to ignore
    /// re-selecting the same device.
    /// </summary>
    int activeValue;

    void OnEnable()
    {
        Device shown = deviceManager.GetShownDevice();

        dropdown.options.Clear();

        int count = 0;
        devices = deviceManager.GetDevices();
        foreach (var device in devices)
        {
            Dropdown.OptionData option = new Dropdown.OptionData("Bite Buddy " + (count + 1));
            dropdown.options.Add(option);

            if (device == shown)
            {
                dropdown.captionText.text = "Bite Buddy " + (count + 1);
                activeValue = count;
                dropdown.value = count;
            }

            count++;
        }

        // Appended after the devices, so its index equals devices.Count, which OnValueChanged
        // treats as no choice.
        Dropdown.OptionData empty = new Dropdown.OptionData(string.Empty);
        dropdown.options.Add(empty);
    }

    public void OnValueChanged(int value)
    {
        // The blank last entry picks no device: the dropdown goes back to the one shown
        if (value == devices.Count)
        {
            // If this re-raises OnValueChanged, the value equals activeValue and nothing further
            // happens.
            dropdown.value = activeValue;
        }
        else if (value != activeValue)
        {
            activeValue = value;
            dropdown.captionText.text = "Bite Buddy " + (value + 1);
            settingsList.SetDevice(devices[value]);
        }
    }
}
