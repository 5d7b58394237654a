using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : AppTest
{
	static float Pos => Get<ScrollRect>("Devices").horizontalNormalizedPosition;

	[Fact]
	public void MyDevicesListsRowsAndForgetsOnlyAfterYes()
	{
		Do("UIManager OpenMyDevices");
		Assert.Contains("No device connected", Screen());
		Do("ble appear AA:01");
		Do("ble appear AA:02");
		Do("UIManager OpenMyDevices");
		Assert.DoesNotContain("No device connected", Screen());
		Assert.EndsWith(" 2", Get<Text>("DeviceRow#1/Name").text);
		Do("DeviceRow#1 ForgetDevice");
		Assert.Contains(Said, s => s.StartsWith("alert: Disconnect?: Are you sure you want to disconnect"));
		Do("NotificationManager AlertResponse false");
		Assert.True(Shown("DeviceParent/AA:02"));
		Do("DeviceRow#1 ForgetDevice");
		Do("NotificationManager AlertResponse true");
		Assert.False(Shown("DeviceParent/AA:02"));
		Assert.DoesNotContain("ID: AA:02", Screen());
		Assert.Equal(1, Get<DeviceManager>("DeviceManager").GetNumDevices());
	}

	[Fact]
	public void TappingRowShowsThatDevice()
	{
		Do("ble appear AA:01");
		Do("ble appear AA:02");
		Wait(0.3);
		Do("UIManager OpenMyDevices");
		Do("point List/DeviceRow/Name");
		Do("MyDevices/List OnPointerUp");
		Assert.False(Shown("DeviceCanvas/MyDevices"));
		Assert.Equal(0, Pos);
	}

	[Fact]
	public void ColourPickedForRowIsSaved()
	{
		Do("ble appear AA:01");
		Do("UIManager OpenMyDevices");
		Do("point List/DeviceRow/Color");
		Do("MyDevices/List OnPointerUp");
		Assert.True(Shown("DeviceCanvas/ColorPicker"));
		Do("ColorPicker ChooseColor 5");
		Assert.False(Shown("DeviceCanvas/ColorPicker"));
		Assert.Equal(Color.magenta, Get<Image>("DeviceRow/Color").color);
		Assert.Equal(new Color(1, 0, 1, 0.39f), Get<Image>("AA:01/Camo").color);
		Assert.Equal(0f, PlayerPrefs.GetFloat("AA:01:PatternColorGreen"));
		Assert.Equal(1f, PlayerPrefs.GetFloat("AA:01:PatternColorRed"));
	}

	[Fact]
	public void SettingsPerDeviceCountAndDropdownSwitchesDevice()
	{
		Do("ble appear AA:01");
		Do("UIManager OpenSettings");
		Assert.True(Shown("DeviceCanvas/Settings"));
		Do("ble appear AA:02");
		Wait(0.3);
		Do("UIManager OpenSettings");
		Assert.False(Shown("DeviceCanvas/Settings"));
		Assert.EndsWith(" 2", Get<Text>("MultiDeviceSettings/Dropdown/Caption").text);
		Do("set MultiDeviceSettings/Dropdown 2"); // the blank last entry
		Assert.EndsWith(" 2", Get<Text>("MultiDeviceSettings/Dropdown/Caption").text);
		Do("set MultiDeviceSettings/Dropdown 0");
		Do("set MultiDeviceSettings/FishBiteVibrate On");
		Do("set MultiDeviceSettings/FishOnAlarmLength 4");
		Assert.Equal(1, PlayerPrefs.GetInt("AA:01:FishBiteVibrate"));
		Assert.Equal(4, PlayerPrefs.GetInt("AA:01:FishOnAlarmLength"));
		Assert.False(PlayerPrefs.HasKey("AA:02:FishBiteVibrate"));
	}

	[Fact]
	public void AlarmChoicePreviewsUntilMenuOpens()
	{
		Do("ble appear AA:01");
		Do("UIManager OpenSettings");
		Do("set Settings/FishOnAlarm PoliceSiren");
		Assert.Equal("sound plays PoliceSiren_PREVIEW", Said.Last());
		Assert.Equal(4, PlayerPrefs.GetInt("AA:01:FishOnAlarm"));
		Do("UIManager OpenMenu");
		Assert.Equal("sound stops", Said.Last());
	}

	[Fact]
	public void MenuSlidesInAndShowDeviceClosesIt()
	{
		UIManager ui = Get<UIManager>("UIManager");
		Do("UIManager OpenMenu");
		Wait(0.4);
		Assert.True(ui.menuCanvas.IsCentered());
		Assert.False(ui.IsDeviceVisible());
		Do("UIManager ShowDevice");
		Wait(0.4);
		Assert.False(ui.menuCanvas.IsCentered());
		Assert.True(ui.IsDeviceVisible());
	}

	[Theory]
	[InlineData("OpenWebsite", "http://www.product-site.example")]
	[InlineData("OpenFeedback", "http://www.product-site.example/contact")]
	[InlineData("OpenHelp", "http://www.product-site.example/works")]
	public void LinksOpenBrowser(string method, string url)
	{
		Do("UIManager " + method);
		Assert.Equal("browser opens " + url, Said.Last());
	}

	[Theory]
	[InlineData("OpenInfo", "Info")]
	[InlineData("OpenRegister", "Register")]
	[InlineData("OpenChangeLocation", "ChangeLocation")]
	public void ScreensOpenTheirViews(string method, string view)
	{
		Do("UIManager " + method);
		Assert.True(Shown("DeviceCanvas/" + view));
	}
}
