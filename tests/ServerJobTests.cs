// Jobs a person does with the catch-log server and the weather, fishing-times and camera stand-ins.
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public abstract class ServerTest : AppTest
{
	protected ServerTest(string gps = "37.7,-122.5") : base(withServer: true, gps: gps) { }

	/// <summary>Frames until done, at most 6 s: a run's first request can take over a second.</summary>
	protected static void Until(Func<bool> done) { for (int i = 0; i < 60 && !done(); i++) Wait(0.1); }
	protected static string T(string path) => Get<Text>(path).text;
	protected static string Field(string path) => Get<InputField>(path).text;
	protected static string Icon(string path) => Get<Image>(path).sprite.name;
	protected static float Bar(string name) => Get<RectTransform>("Forecast/" + name).anchorMax.y;
	protected static List<Stringer> Catches => Get<ConnectionManager>("ConnectionManager").GetStringers();
	protected static List<WeatherForecast> Hours => Get<Weather>("DeviceCanvas/Weather").forecastContent.GetComponentsInChildren<WeatherForecast>().ToList();

	protected static void Login(string password = "secret")
	{
		Do("ConnectionManager CreateToken angler " + password);
		Until(() => Catches.Count > 0 || Said.Any(s => s.StartsWith("alert: Login Failed")));
		Wait(0.2);
	}

	/// <summary>Types a zip code once the start's GPS lookup is over, and waits for its lookup.</summary>
	protected static void Zip(string zip)
	{
		Func<bool> done = () => !Get<LocationManager>("LocationManager").Polling();
		Until(done);
		Do("UIManager OpenChangeLocation");
		Do("set ChangeLocation/Zip " + zip);
		Until(done);
	}

	/// <summary>The catches the server holds for angler.</summary>
	protected static JsonArray Served()
	{
		using HttpClient client = new HttpClient();
		client.DefaultRequestHeaders.Add("Authorization", "Basic YW5nbGVyOnNlY3JldA==");
		return JsonNode.Parse(client.GetStringAsync(Environment.GetEnvironmentVariable("WWW_SERVER") + "/catches").Result)["data"].AsArray();
	}
}

public class ServerJobTests : ServerTest
{
	[Fact]
	public void SignInShowsProfileAndCatches()
	{
		Login();
		Assert.True(Shown("DeviceCanvas/Profile"));
		Assert.Equal("Sam Rivers\nSan Francisco, CA\nangler@example.com", T("Profile/Text"));
		Assert.Equal("http://catchlog.example/assets/img/users/angler.png", Icon("Profile/Photo"));
		Do("UIManager OpenMyStringer");
		Assert.Equal("May 14, 2016\nStriped Bass 8.5 lbs\nSan Francisco, CA", T("StringerRow/Text#1"));
	}

	[Fact]
	public void WrongPasswordAlertsThenReturnsToLogin()
	{
		Login("nope");
		Assert.Contains("alert: Login Failed: Incorrect username or password. [Ok]", Said);
		Do("NotificationManager AlertResponse true");
		Assert.True(Shown("DeviceCanvas/Login"));
	}

	[Fact]
	public void StoredTokenSignsInAtNextStartWithoutAlert()
	{
		Login();
		Do("focus false");
		Start();
		Until(() => Catches.Count > 0);
		Assert.Equal(2, Catches.Count);
		Assert.DoesNotContain(Said, s => s.StartsWith("alert"));
		Do("UIManager OpenLoginOrProfile");
		Assert.StartsWith("Sam Rivers", T("Profile/Text"));
	}

	[Fact]
	public void SignOutClearsProfileAndList()
	{
		Login();
		Do("ConnectionManager ClearToken");
		Assert.Equal("blankProfile", Icon("Profile/Photo"));
		string profile = T("Profile/Text");
		Do("UIManager OpenMyStringer");
		Assert.False(Shown("StringerRow"));
		Do("UIManager OpenLoginOrProfile");
		Assert.True(Shown("DeviceCanvas/Login"));
		Assert.DoesNotContain("Sam", profile);
	}

	[Fact]
	public void LoginFromMyStringerLandsOnItOnce()
	{
		Do("UIManager OpenLoginOrMyStringer");
		Assert.True(Shown("DeviceCanvas/Login"));
		Login();
		Assert.True(Shown("DeviceCanvas/MyStringer"));
		Do("ConnectionManager ClearToken");
		Login();
		Assert.True(Shown("DeviceCanvas/Profile"));
	}

	[Fact]
	public void FishOnWhileSignedOutLeadsToEditorAfterLogin()
	{
		FishOn();
		Do("NotificationManager AlertResponse true");
		Assert.Contains("alert: Alert: In order to submit a fish, please sign in. [YES] [NO]", Said);
		Do("NotificationManager AlertResponse true");
		Login();
		Assert.True(Shown("DeviceCanvas/MyStringerAdd"));
	}

	[Fact]
	public void FishOnYesWhileSignedInOpensEditorWithCameraWhenSet()
	{
		Login();
		Do("ble appear AA:01");
		Do("UIManager OpenSettings");
		Do("set Settings/FishOnAutoCamera On");
		FishOn();
		Do("NotificationManager AlertResponse true");
		Assert.True(Shown("DeviceCanvas/MyStringerAdd"));
		Assert.Contains("camera takes a photo", Said);
		Assert.Equal("photo", Icon("MyStringerAdd/Picture"));
	}

	[Fact]
	public void EditProfileShowsChangesOnProfile()
	{
		Login();
		Do("UIManager OpenEditProfile");
		Assert.Equal(new[] { "Sam", "Rivers", "San Francisco", "CA", "angler@example.com", "angler" },
			new[] { "FirstName", "LastName", "City", "State", "Email", "Username" }.Select(f => Field("ProfileEdit/" + f)));
		Do("set ProfileEdit/FirstName Samuel");
		Do("set ProfileEdit/City Oakland");
		Do("ProfileEdit Save");
		Assert.Equal("Samuel Rivers\nOakland, CA\nangler@example.com", T("Profile/Text"));
	}

	[Fact]
	public void NewCatchListedAtOnceThenGetsServerId()
	{
		Login();
		Do("UIManager OpenEditStringer");
		Do("set MyStringerAdd/Species Halibut");
		Do("set MyStringerAdd/Location Half Moon Bay, CA");
		Get<StringerEditor>("MyStringerAdd").Save(); // the tap, read before a frame can take the reply
		Assert.Equal(-1, Catches[0].id);
		Assert.Equal("\nHalibut \nHalf Moon Bay, CA", T("StringerRow/Text"));
		Until(() => Catches[0].id != -1);
		Assert.Equal(new[] { 3, 2, 1 }, Catches.Select(c => c.id));
		JsonNode saved = Served().Single(c => (int)c["id"] == 3);
		Assert.Equal("Halibut Half Moon Bay CA", saved["type"] + " " + saved["city"] + " " + saved["state"]);
	}

	[Fact]
	public void EditedCatchPostsToItsId()
	{
		Login();
		Do("UIManager OpenMyStringer");
		Do("MyStringer Edit 0");
		Assert.Equal("Tarpon", Field("MyStringerAdd/Species"));
		Do("set MyStringerAdd/Weight 45 lbs");
		Do("MyStringerAdd Save");
		Until(() => (string)Served()[1]["weight"] == "45 lbs");
		Assert.Equal(new[] { 1, 2 }, Served().Select(c => (int)c["id"]));
		Assert.Equal("45 lbs", (string)Served()[1]["weight"]);
	}

	[Fact]
	public void DeletedCatchGoneFromListAndServer()
	{
		Login();
		Do("UIManager OpenMyStringer");
		Do("MyStringer Edit 0");
		Do("MyStringerAdd Delete");
		Assert.Contains("delete https://catchlog.example/catches/2: 200", Said);
		Assert.Equal("May 14, 2016\nStriped Bass 8.5 lbs\nSan Francisco, CA", T("StringerRow/Text"));
		Assert.False(Shown("StringerRow#1"));
		Assert.Equal(1, (int)Served().Single()["id"]);
	}

	[Fact]
	public void DatePickerAnswerFillsDate()
	{
		Do("UIManager OpenEditStringer");
		Do("MyStringerAdd PickDate");
		Assert.Contains("date picker opens", Said);
		Do("NotificationManager DatePickerResponse July 4, 2016");
		Assert.Equal("July 4, 2016", Field("MyStringerAdd/Date"));
	}

	[Fact]
	public void WeatherShowsPlaceTemperatureIconAndHours()
	{
		Do("UIManager OpenWeather");
		Until(() => Hours.Count > 0);
		Assert.Equal("San Francisco, CA", T("Weather/Location"));
		Assert.Equal("72°", T("Weather/Temperature"));
		Assert.Equal("DayClear", Icon("Weather/Icon"));
		Assert.Equal(24, Hours.Count);
		Assert.Equal(new[] { "9AM", "12PM", "4PM", "12AM" }, new[] { 0, 3, 7, 15 }.Select(i => Hours[i].timeText.text));
		Assert.Equal("DayUnknown", Hours[7].weatherIcon.sprite.name); // Haze
	}

	[Fact]
	public void ForecastShowsScoresBarsAndTides()
	{
		Do("UIManager OpenForecast");
		Until(() => T("Forecast/EveningTide0") != "");
		Assert.Equal("70 40 85", T("Forecast/Morning") + " " + T("Forecast/Afternoon") + " " + T("Forecast/Dusk"));
		Assert.Equal(0.66f, Bar("MorningBar"), 3);
		Assert.Equal(0.42f, Bar("AfternoonBar"), 3);
		Assert.Equal(0.78f, Bar("DuskBar"), 3);
		// Hour 12 counts as morning; the next day's tide is left out
		Assert.Equal("L 12:41 PM|H 5:03 AM|L 11:05 PM|H 5:48 PM", string.Join("|",
			new[] { "MorningTide0", "MorningTide1", "EveningTide0", "EveningTide1" }.Select(t => T("Forecast/" + t))));
	}

	[Fact]
	public void ForecastWithoutFishingDataOrTidesSaysNoData()
	{
		Do("UIManager OpenForecast");
		Zip("99701");
		Until(() => T("Forecast/Location") == "Fairbanks, AK" && T("Forecast/MoonOverhead") == "No Data");
		Assert.Equal("No Data No Data No Data", T("Forecast/FirstLight") + " " + T("Forecast/MorningTide0") + " " + T("Forecast/EveningTide0"));
		Assert.Equal("0", T("Forecast/Dusk"));
		Assert.Equal(0.108f, Bar("DuskBar"), 3); // a zero score keeps a sliver of bar
	}

	[Fact]
	public void ZipThenGpsChangeTheOpenWeather()
	{
		Do("UIManager OpenWeather");
		Until(() => Hours.Count > 0);
		Zip("33101");
		Until(() => T("Weather/Location") == "Miami, FL" && Hours.Count == 4);
		Assert.Equal("84°", T("Weather/Temperature"));
		Assert.Equal("DayUnknown", Icon("Weather/Icon"));
		Do("UIManager SetGPSLocation");
		Until(() => T("Weather/Temperature") == "72°");
		Assert.Equal("San Francisco, CA", T("Weather/Location"));
	}

	[Fact]
	public void UnknownZipChangesNothing()
	{
		Do("UIManager OpenWeather");
		Until(() => Hours.Count > 0);
		Zip("00000");
		Wait(1);
		Assert.Equal("San Francisco, CA", T("Weather/Location"));
		Assert.Equal(24, Hours.Count);
		Assert.Equal("94107", Get<LocationManager>("LocationManager").Zipcode());
	}

	[Fact]
	public void CameraRecordsOnFishOnAndStopsOnNo()
	{
		Do("UIManager OpenGoPro");
		Do("set GoPro/Password reelcam");
		FishOn();
		Until(() => console.ToString().Contains("camera: recording started"));
		Assert.Contains("camera: power on", console.ToString());
		Do("NotificationManager AlertResponse false");
		Until(() => console.ToString().Contains("camera: recording stopped"));
		Assert.Contains("camera: recording stopped", console.ToString());
	}

	[Fact]
	public void CameraStopsByItselfAfterRecordLength()
	{
		Do("UIManager OpenGoPro");
		Do("set GoPro/Password reelcam");
		Do("set GoPro/RecordLength 1");
		FishOn();
		Until(() => console.ToString().Contains("camera: recording started"));
		Assert.DoesNotContain("camera: recording stopped", console.ToString());
		Wait(1.5);
		Assert.Contains("camera: recording stopped", console.ToString());
	}

	[Fact]
	public void PrepareFacebookAnswersFailedLogin()
	{
		bool? ok = null;
		string message = null;
		Get<ConnectionManager>("ConnectionManager").PrepareFacebook((b, m) => { ok = b; message = m; });
		Assert.False(ok);
		Assert.Equal("Facebook failed to log in.", message);
	}
}
