// Rules the server jobs rest on: pictures, ids, the date picker, silent sign-in, camera settings, places.
using Xunit;

public class ServerRuleTests : ServerTest
{
	[Fact]
	public void CatchWithoutImageShowsDefaultPicture()
	{
		Login();
		Do("UIManager OpenMyStringer");
		Assert.Equal("defaultStringerPicture", Icon("StringerRow/Picture#0"));
		Assert.Equal("http://catchlog.example/assets/img/catches/catch1.png", Icon("StringerRow/Picture#1"));
	}

	[Fact]
	public void SavedNewCatchEditedAgainKeepsItsId()
	{
		Login();
		Do("UIManager OpenEditStringer");
		Do("set MyStringerAdd/Species Halibut");
		Do("MyStringerAdd Save");
		// Editing starts only once the server has given the new catch its id, 3.
		Until(() => Catches[0].id == 3);
		Do("MyStringer Edit 0");
		Do("set MyStringerAdd/Notes Kept");
		Do("MyStringerAdd Save");
		Until(() => (string)Served()[2]["notes"] == "Kept");
		// Still three served catches, so the second save updated catch 3 rather than adding one.
		Assert.Equal(3, Served().Count);
		Assert.Equal(new[] { 3, 2, 1 }, Catches.Select(c => c.id));
	}

	[Fact]
	public void DeletingAnUnsavedCatchSendsNothing()
	{
		Login();
		Do("UIManager OpenEditStringer");
		Do("MyStringerAdd Delete");
		Assert.True(Shown("DeviceCanvas/MyStringer"));
		Assert.DoesNotContain(Said, s => s.StartsWith("delete"));
		// The unsaved catch was never counted; the two served catches stay.
		Assert.Equal(2, Catches.Count);
	}

	[Fact]
	public void SecondDatePickerWhileOneIsOpenIsDropped()
	{
		Do("UIManager OpenEditStringer");
		Do("MyStringerAdd PickDate");
		Do("MyStringerAdd PickDate");
		// A second request while the picker is open must not open another.
		Assert.Single(Said, "date picker opens");
		Do("NotificationManager DatePickerResponse May 1, 2016");
		// After an answer the picker may open again.
		Do("MyStringerAdd PickDate");
		Assert.Equal(2, Said.Count(s => s == "date picker opens"));
	}

	[Fact]
	public void FailedStoredTokenIsSilentAtStart()
	{
		Login("nope");
		// Losing focus before Start stands for leaving and restarting the app.
		Do("focus false");
		Start();
		Wait(1.5);
		// Three pieces means the failure was logged twice, once at login and once at start.
		Assert.Equal(3, console.ToString().Split("Failed Logged").Length); // tried again at start
		Assert.DoesNotContain(Said, s => s.StartsWith("alert"));
		Assert.False(Shown("DeviceCanvas/Login"));
	}

	[Fact]
	public void GoProSettingsReachBackgroundWithoutItsScreen()
	{
		Do("UIManager OpenGoPro");
		Do("set GoPro/Password reelcam");
		Do("set GoPro/RecordLength soon"); // not a number: 0, record until answered
		Do("focus false");
		Start();
		// Leaving after the restart, without reopening the camera screen, must still pass the
		// settings to the background.
		Do("focus false");
		Assert.Contains("background camera: password reelcam, record 0 s, configured True", Said);
	}

	[Fact]
	public void SingleHourAfterSunsetGivesNightIconNoRows()
	{
		Do("UIManager OpenWeather");
		Until(() => Hours.Count > 0);
		Zip("99701");
		Until(() => T("Weather/Temperature") == "5°");
		Assert.Equal("NightSnow", Icon("Weather/Icon"));
		Assert.Empty(Hours);
	}

	[Fact]
	public void HandSetPlaceOutlivesRestartWithGps()
	{
		Zip("33101");
		Do("focus false");
		Start();
		Do("UIManager OpenForecast");
		Until(() => T("Forecast/Dusk") != "");
		Assert.Equal("Miami, FL 90", T("Forecast/Location") + " " + T("Forecast/Dusk"));
	}

	[Fact]
	public void FailedRequestsKeepWeatherAndGiveForecastNoData()
	{
		Do("UIManager OpenWeather");
		Until(() => Hours.Count > 0);
		Environment.SetEnvironmentVariable("WWW_SERVER", "http://127.0.0.1:1"); // nothing listens there
		Do("UIManager OpenForecast");
		Until(() => T("Forecast/MoonOverhead") != "");
		Assert.Equal("No Data 0 No Data", T("Forecast/MoonOverhead") + " " + T("Forecast/Dusk") + " " + T("Forecast/MorningTide0"));
		Do("UIManager OpenWeather");
		Wait(0.5);
		// The weather screen keeps what it loaded before the server became unreachable.
		Assert.Equal("San Francisco, CA 72°", T("Weather/Location") + " " + T("Weather/Temperature"));
		Assert.Equal(24, Hours.Count);
	}
}

public class ServerNoGpsTests : ServerTest
{
	/// <summary>
	/// With no GPS there is no place until a zip is given.
	/// </summary>
	public ServerNoGpsTests() : base(gps: null) { }

	[Fact]
	public void WeatherWaitsForZip()
	{
		Do("UIManager OpenWeather");
		Wait(1);
		Assert.Equal("", T("Weather/Location"));
		Zip("94107");
		Until(() => Hours.Count > 0);
		Assert.Equal("San Francisco, CA", T("Weather/Location"));
	}
}
