using UnityEngine;
using UnityEngine.UI;

// One settings row: shows and saves one alert setting of its list's device
public class SettingAlert : MonoBehaviour
{
	public enum SettingGroup { FishOn, FishBite }
	public enum SettingCategory { Alarm, AlarmLength, Vibrate, Flash, AutoCamera }
	// The sound files' order
	public enum SettingAlarm { AlarmAlert, AnnoyingAlarm, FirePager, PagerBeeps, PoliceSiren,
		SchoolFire, ShipBrass, SirenNoise, SmokeAlarm, WeatherAlert, WoopWoop }

	public SettingGroup group;
	public SettingCategory category;
	public Dropdown dropdown;

	// True while the saved value is being shown, so the change event does not save it again
	bool showing;

	void OnEnable()
	{
		// The list refreshes its rows when it has a device
		if (GetComponentInParent<SettingList>().device)
		{
			Refresh();
		}
	}

	// Shows the saved value without saving or previewing it
	public void Refresh()
	{
		int defaultValue = 0;
		if (category == SettingCategory.AlarmLength)
		{
			defaultValue = group == SettingGroup.FishOn ? 10 : 1;
		}

		int value = PlayerPrefs.GetInt(Key(), defaultValue);
		int index = value;
		if (category == SettingCategory.AlarmLength)
		{
			index = dropdown.options.FindIndex(option => option.text == value.ToString());
		}

		showing = true;
		dropdown.value = index;
		showing = false;
		dropdown.captionText.text = dropdown.options[index].text;
	}

	public void SetValue(int index)
	{
		if (showing)
		{
			return;
		}

		int value = category == SettingCategory.AlarmLength ? int.Parse(dropdown.options[index].text) : index;
		PlayerPrefs.SetInt(Key(), value);
		dropdown.captionText.text = dropdown.options[index].text;

		if (category == SettingCategory.Alarm)
		{
			NotificationManager notificationManager = GameObject.Find("NotificationManager").GetComponent<NotificationManager>();
			notificationManager.Preview(GetComponentInParent<SettingList>().device, group);
		}
	}

	// The key NotificationManager reads, e.g. "7:FishOnAlarmLength"
	string Key()
	{
		return GetComponentInParent<SettingList>().device.deviceID + ":" + group.ToString() + category.ToString();
	}
}
