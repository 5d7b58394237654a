/*
 * Drives the app through host commands and checks the alerts it raises: bite and fish-on sounds,
 * the catch question and its answers, pausing, the settings handed over when focus is lost, and
 * which alarm file each length picks. Most checks read Said, the lines the engine host has said,
 * counted by prefix.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AlertTests : AppTest
{
	static DeviceManager Dm => Get<DeviceManager>("DeviceManager");
	static bool Paused(string id) => Dm.IsPaused(Get<Device>("DeviceParent/" + id));
	static int Count(string line) => Said.Count(s => s.StartsWith(line));
	/// <summary>
	/// This is the full line said for the catch question, so tests can check that it appears and,
	/// before its delay has passed, that it does not.
	/// </summary>
	const string Question = "alert: Alert: Did you catch a fish? [YES] [NO]";

	[Fact]
	public void BiteSoundsPopsUpAndShowsDeviceVibratingOnlyWhereSet()
	{
		Do("ble appear AA:01");
		Do("UIManager OpenSettings");
		// Vibration and flash are switched on after AA:01 appears but before AA:02 does, and the
		// final counts expect both only for AA:01's bite, while the bite sound plays for each
		// sensor.
		Do("set Settings/FishBiteVibrate On");
		Do("set Settings/FishBiteFlash On");
		Do("UIManager ShowDevice");
		Do("ble appear AA:02");
		Wait(0.3);
		// Before the bite AA:01's popup rests 60 units up; 0.5 s after the bite it is back at
		// zero, with the list scrolled to the first device.
		Assert.Equal(new Vector2(0, 60), Get<RectTransform>("AA:01/Popup").anchoredPosition);
		Do("ble send AA:01 " + Packet(8192));
		Assert.Contains("sound plays AlarmAlert_FISHBITE", Said);
		Assert.Contains("phone vibrates", Said);
		Assert.Contains("flash light on for 1 s", Said);
		Wait(0.5);
		Assert.Equal(Vector2.zero, Get<RectTransform>("AA:01/Popup").anchoredPosition);
		Assert.Equal(0, Get<ScrollRect>("Devices").horizontalNormalizedPosition);
		Wait(0.6);
		Do("ble send AA:02 " + Packet(8192));
		Assert.Equal(2, Count("sound plays AlarmAlert_FISHBITE"));
		Assert.Equal(1, Count("phone vibrates"));
		Assert.Equal(1, Count("flash light"));
	}

	[Fact]
	public void FishOnAsksPausesAndAnswers()
	{
		Do("ble appear AA:01");
		FishOn("AA:01");
		Assert.Contains("sound plays AlarmAlert_FISHON", Said);
		Assert.Contains(Question, Said);
		Assert.True(Paused("AA:01"));
		// Answering no lifts the pause again. Answering yes while signed out asks for sign-in
		// instead, and yes to that opens the login screen.
		Do("NotificationManager AlertResponse false");
		Assert.False(Paused("AA:01"));
		FishOn("AA:01");
		Do("NotificationManager AlertResponse true");
		Assert.Contains("alert: Alert: In order to submit a fish, please sign in. [YES] [NO]", Said);
		Do("NotificationManager AlertResponse true");
		Assert.True(Shown("DeviceCanvas/Login"));
	}

	[Fact]
	public void BackgroundHandsSettingsToPluginAndBlocksAlerts()
	{
		Do("ble appear AA:01");
		Do("focus false");
		// The expected values are what a fresh APP_DATA holds: thresholds 0.70 and 0.45,
		// sensitivity 2.00, an empty camera password and a record time of 0.
		Assert.Contains("background alerts for AA:01: fish on 0.70, bite 0.45, sounds /Data/Raw/AlarmAlert_FISHON.mp3 /Data/Raw/AlarmAlert_FISHBITE.mp3, sensitivity 2.00, active", Said);
		Assert.Contains("background camera: password , record 0 s, configured False", Said);
		Assert.Contains("Bluetooth keeps running in the background", Said);
		Do("ble send AA:01 " + Packet(8192));
		Assert.Equal(0, Count("sound plays"));
		Do("focus true");
		Assert.Contains("app in the foreground", Said);
	}

	[Fact]
	public void FishOnInBackgroundShowsDeviceThenAsksAndPauses()
	{
		Do("ble appear AA:01");
		Do("ble appear AA:02");
		Wait(0.3);
		Do("DeviceManager FishOnInBackground AA:01");
		// The list scrolls to AA:01 at once, but the question is said only after a further 0.5 s.
		Assert.Equal(0, Get<ScrollRect>("Devices").horizontalNormalizedPosition);
		Assert.DoesNotContain(Question, Said);
		Wait(0.5);
		Assert.Contains(Question, Said);
		Assert.True(Paused("AA:01"));
		Assert.Contains("AA:01/PauseButton/Label: Resume", Screen());
	}

	[Fact]
	public void SecondAlertWhileOneShowsIsDropped()
	{
		Do("ble appear AA:01");
		FishOn("AA:01");
		Do("UIManager OpenMyDevices");
		Do("DeviceRow ForgetDevice");
		Assert.Equal(1, Count("alert:"));
	}

	[Fact]
	public void BiteCooldownLastsItsAlertLength()
	{
		Do("ble appear AA:01");
		// Three bite packets in a row give one sound; once 1 s has passed, a fourth plays again.
		Do("ble send AA:01 " + Packet(1600));
		Do("ble send AA:01 " + Packet(1600));
		Do("ble send AA:01 " + Packet(1600));
		Assert.Equal(1, Count("sound plays"));
		Wait(1);
		Do("ble send AA:01 " + Packet(1600));
		Assert.Equal(2, Count("sound plays AlarmAlert_FISHBITE"));
	}

	[Theory]
	[InlineData("FishBiteAlarmLength 4", "FISHON.mp3 /Data/Raw/AlarmAlert_PREVIEW.mp3")]
	[InlineData("FishOnAlarmLength 1", "FISHBITE.mp3 /Data/Raw/AlarmAlert_FISHBITE.mp3")]
	[InlineData("FishOnAlarmLength 10", "FISHON.mp3 /Data/Raw/AlarmAlert_FISHBITE.mp3")]
	public void AlertFileNamedByLength(string row, string files)
	{
		Do("ble appear AA:01");
		Do("UIManager OpenSettings");
		Do("set Settings/" + row);
		Do("focus false");
		// The expected text is the end of the fish-on path, then the whole bite path and a comma.
		// A bite length of 4 makes PREVIEW the bite file, a fish-on length of 1 makes FISHBITE the
		// fish-on file, and a length of 10 keeps FISHON.
		Assert.Contains("sounds /Data/Raw/AlarmAlert_" + files + ",", Said.Single(s => s.StartsWith("background alerts")));
	}
}
