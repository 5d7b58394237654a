/*
 * Checks each sensor's device card: its number and colour, the waveform drawn from gyro packets,
 * the bite and fish-on lines and how they are kept across a restart, pausing, scrolling to a
 * device, the decoding of raw readings and the end of the palette. Each test sends Bluetooth
 * events and slider values through host commands, then reads back the card's components and
 * DeviceManager's getters.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DeviceTests : AppTest
{
	static DeviceManager Dm => Get<DeviceManager>("DeviceManager");
	static Device Dev(string id) => Get<Device>("DeviceParent/" + id);
	static Vector2 At(string path) => Get<RectTransform>(path).anchoredPosition;

	[Fact]
	public void SensorsTakePlaceholderThenNextColourAndNumber()
	{
		Do("ble appear AA:01");
		// Once a sensor appears, no card named invalid is left under DeviceParent. The first
		// sensor gets number 1 and cyan at alpha 0.39, and the second gets number 2 and grey.
		Assert.False(Shown("DeviceParent/invalid"));
		Assert.Equal("1", Get<Text>("AA:01/Id").text);
		Assert.Contains("AA:01/Camo: image  RGBA(0, 1, 1, 0.39)", Screen());
		Do("ble appear AA:02");
		Assert.Equal("2", Get<Text>("AA:02/Id").text);
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.39f), Dm.GetColor(Dev("AA:02")));
		Do("ble drop AA:02");
		Assert.False(Dm.IsConnected(Dev("AA:02")));
		Assert.True(Dm.IsConnected(Dev("AA:01")));
		// A packet starting with 42 is read here as a battery report: its second byte, 0x37 (55),
		// comes back as the level.
		Do("ble send AA:01 42 37 00 00 00 0D");
		Assert.Equal(0x37, Dm.GetBatteryLevel(Dev("AA:01")));
	}

	[Fact]
	public void GyroPacketsDrawWaveform()
	{
		Do("ble appear AA:01");
		Do("wait 0.1");
		string before = Do("graph AA:01");
		// Column 15 is the centre line, and the decode theory below measures against the same
		// centre with IndexOf + LastIndexOf - 30.
		Assert.All(before.Split('\n'), row => Assert.Equal(15, row.IndexOf('*')));
		Do("ble send AA:01 " + Packet(8192));
		string top = Do("graph AA:01").Split('\n')[0];
		Assert.True(top.LastIndexOf('*') > 20, top);
	}

	[Fact]
	public void LinesMoveTogetherAndAreKeptOnNextStart()
	{
		Do("ble appear AA:01");
		// Raising the bite line to 0.9 pulls the fish-on slider up to 0.9 as well and stores it
		// under AA:01:FishOnSlider.
		Do("set AA:01/BiteLine 0.9");
		Do("set AA:01/Sensitivity 3");
		Assert.Equal(new Vector2(-92, 0), At("AA:01/LeftBiteLine"));
		Assert.Equal(0.9f, Dev("AA:01").sliderFishOnLine.value);
		Assert.Equal(new Vector2(112, 0), At("AA:01/RightFishOnLine"));
		Assert.Equal(0.9f, PlayerPrefs.GetFloat("AA:01:FishOnSlider"));
		Do("set AA:01/FishOnLine 1");
		// Focus is lost before Start runs the app again on the same APP_DATA, so the checks after
		// it read what was kept: the bite line is still 0.9, the sensitivity is still 3, and the
		// fish-on line moves out to -120.
		Do("focus false");
		Start();
		Do("ble appear AA:01");
		Assert.Equal(0.9f, PlayerPrefs.GetFloat("AA:01:BiteLineSlider"));
		Assert.Equal(3f, Dm.GetSensitivity(Dev("AA:01")));
		Assert.Equal(new Vector2(-92, 0), At("AA:01/LeftBiteLine"));
		Assert.Equal(new Vector2(-120, 0), At("AA:01/LeftFishOnLine"));
	}

	[Fact]
	public void PauseBlocksAlertsUntilResumed()
	{
		Do("ble appear AA:01");
		Do("AA:01/PauseButton Toggle");
		Assert.True(Shown("AA:01/Paused"));
		Assert.Contains("PauseButton/Label: Resume", Screen());
		Do("ble send AA:01 " + Packet(8192));
		Do("ble send AA:01 " + Packet(8192));
		Assert.Empty(Said);
		Do("AA:01/PauseButton Toggle");
		Assert.False(Dm.IsPaused(Dev("AA:01")));
		Assert.False(Shown("AA:01/Paused"));
		Assert.Contains("PauseButton/Label: Pause", Screen());
	}

	[Fact]
	public void ShowDeviceScrollsToItAndShowsNumbersThenFades()
	{
		Do("ble appear AA:01");
		Do("ble appear AA:02");
		Wait(0.5);
		Assert.Equal(1, Get<ScrollRect>("Devices").horizontalNormalizedPosition);
		Assert.True(Get<Text>("AA:01/Id").color.a < 0.7f);
		Do("UIManager ShowDevice 0");
		Assert.Equal(0, Get<ScrollRect>("Devices").horizontalNormalizedPosition);
		Assert.True(Get<Text>("AA:01/Id").color.a > 0.9f);
		Assert.Contains("AA:02/Id: 2", Screen());
		Wait(1.6);
		Assert.DoesNotContain("/Id:", Screen());
		Do("ble appear AA:03");
		Do("UIManager ShowDevice 0");
		Wait(0.3);
		Assert.Equal(0, Get<ScrollRect>("Devices").horizontalNormalizedPosition);
	}

	[Theory]
	[InlineData(200, 0f, 0)]
	[InlineData(-8192, -0.654f, -1)]
	[InlineData(32767, 0.654f, 1)]
	public void DecodeDeadZoneAndClamp(short raw, float level, int side)
	{
		Do("ble appear AA:01");
		Do("ble send AA:01 " + Packet(raw));
		Assert.Equal(level, Dm.GetGyroPadding(Dev("AA:01")), 2);
		string top = Do("graph AA:01").Split('\n')[0];
		// When both stars sit at column 15, 15 + 15 - 30 gives 0, so the sign tells on which side
		// of the centre the trace lies. Raw 200 falls in the dead zone, with no bite. 32767 reads
		// 0.654, the same size as -8192, so larger readings are clamped.
		Assert.Equal(side, Math.Sign(top.IndexOf('*') + top.LastIndexOf('*') - 30));
		Assert.Equal(side != 0, Said.Contains("sound plays AlarmAlert_FISHBITE"));
	}

	[Theory]
	[InlineData(0f, 0.05f)]
	[InlineData(0.75f, 0.70f)]
	public void ThresholdsFollowSliders(float slider, float threshold)
	{
		Do("ble appear AA:01");
		Do("set AA:01/FishOnLine " + slider);
		Do("set AA:01/BiteLine " + slider);
		// A slider at 0 gives a threshold of 0.05 and a slider at 0.75 gives 0.70, the same for
		// fish-on and bite.
		Assert.Equal(threshold, Dm.GetFishOnThreshold(Dev("AA:01")), 3);
		Assert.Equal(threshold, Dm.GetFishBiteThreshold(Dev("AA:01")), 3);
	}

	[Fact]
	public void PaletteRunsOutAtEighthDevice()
	{
		for (int i = 1; i <= 8; i++) Do("ble appear AA:0" + i);
		// The first seven devices get palette colours at alpha 0.39; the eighth gets clear white
		// but is still numbered 8.
		Assert.Equal(0.39f, Dm.GetColor(Dev("AA:07")).a);
		Assert.Equal(new Color(1, 1, 1, 0), Dm.GetColor(Dev("AA:08")));
		Assert.Equal("8", Get<Text>("AA:08/Id").text);
	}
}
