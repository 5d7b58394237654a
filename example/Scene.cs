// The host's part of the scene that Unity would load: every manager, view, prefab and the wiring
// the scene would hold, with blank, named placeholder art and sounds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
	/// <summary>
	/// Alarm names in enum order feed both the Alarm rows' dropdown options and the three clip
	/// lists, so option N lines up with clip N in each list.
	/// </summary>
	static readonly string[] alarms = Enum.GetNames(typeof(SettingAlert.SettingAlarm));

	/// <summary>Builds the scene anew and loads it (Awake and OnEnable of what is active).</summary>
	public static void Load()
	{
		// Build does all the wiring before EngineHost.Load is called, so every reference set in
		// Build is already in place when loading begins.
		EngineHost.Reset();
		Build();
		EngineHost.Load();
	}

	static GameObject Make(string name, GameObject parent = null, bool active = true)
	{
		GameObject o = new GameObject(name);
		// With worldPositionStays false the local position is kept as set; a null parent, passed
		// on through parent?.transform, makes a root object.
		o.transform.SetParent(parent?.transform, false);
		o.SetActive(active);
		return o;
	}

	/// <summary>
	/// Each component gets its own child object and so its own path segment:
	/// Add&lt;Image&gt;("Graph", root) is found as "Device/Graph".
	/// </summary>
	static T Add<T>(string name, GameObject parent) where T : Component, new() => Make(name, parent).AddComponent<T>();

	static Text Label(string name, GameObject parent, string text = "")
	{
		Text t = Add<Text>(name, parent);
		t.text = text;
		return t;
	}

	static InputField Field(string name, GameObject parent, Action<string> onEndEdit = null)
	{
		InputField field = Add<InputField>(name, parent);
		if (onEndEdit != null) field.onEndEdit.AddListener(s => onEndEdit(s));
		return field;
	}

	static Texture2D Art(string name, int width = 1, int height = 1) => new Texture2D(width, height) { name = name };

	/// <summary>
	/// A 1x1 named sprite, so Screen's image line names which art an Image holds.
	/// </summary>
	static Sprite Blank(string name) => Sprite.Create(Art(name), new Rect(0, 0, 1, 1), Vector2.zero);

	static RectTransform Mark(string name, GameObject parent, float x)
	{
		RectTransform rect = (RectTransform)Add<Image>(name, parent).transform;
		// A nonzero x makes Screen list the mark with its "at" position even without a sprite or
		// tint.
		rect.anchoredPosition = new Vector2(x, 0);
		return rect;
	}

	static Slider Bar(string name, GameObject parent, float min, float max, float value, Action<Slider> onChange)
	{
		Slider slider = Add<Slider>(name, parent);
		slider.minValue = min;
		slider.maxValue = max;
		// The value is set before the listener is added, so building does not call onChange; the
		// listener passes the slider itself, not the float.
		slider.value = value;
		slider.onValueChanged.AddListener(v => onChange(slider));
		return slider;
	}

	/// <summary>One device panel, as the device prefab holds it.</summary>
	static GameObject DevicePanel()
	{
		// DevicePanel builds both the placeholder and the prefab, so added devices share the
		// placeholder's layout and child names.
		GameObject root = Make("Device");
		Device device = root.AddComponent<Device>();
		device.graphImage = Add<Image>("Graph", root);
		device.pauseImage = Add<Image>("Paused", root);
		device.pauseImage.sprite = Blank("Paused");
		// The pause image starts hidden, so Find cannot reach "Paused" until something activates
		// it.
		device.pauseImage.gameObject.SetActive(false);
		// Bite line starts at 0.5 and fish-on at 0.75 of a 0 to 1 range; sensitivity runs from 0.5
		// to 4, starting at 2.
		device.sliderBiteLine = Bar("BiteLine", root, 0, 1, 0.5f, device.ChangeBiteLine);
		device.sliderFishOnLine = Bar("FishOnLine", root, 0, 1, 0.75f, device.ChangeFishOnLine);
		device.sliderSensitivity = Bar("Sensitivity", root, 0.5f, 4, 2, device.ChangeSensitivity);
		device.leftBiteLine = Mark("LeftBiteLine", root, -100);
		device.rightBiteLine = Mark("RightBiteLine", root, 100);
		device.leftFishOnLine = Mark("LeftFishOnLine", root, -120);
		device.rightFishOnLine = Mark("RightFishOnLine", root, 120);
		device.pauseButton = Add<ButtonPause>("PauseButton", root);
		device.pauseButton.label = Label("Label", device.pauseButton.gameObject, "Pause");
		device.camoPattern = Add<Image>("Camo", root);
		// A clear colour still differs from white, so Screen lists the camo image, with alpha 0.
		device.camoPattern.color = Color.clear;
		device.idText = Label("Id", root);
		device.popup = Add<DevicePopup>("Popup", root);
		((RectTransform)device.popup.transform).sizeDelta = new Vector2(360, 60);
		device.popup.gameObject.AddComponent<Image>().sprite = Blank("Popup");
		Label("Text", device.popup.gameObject, "Bite!");
		return root;
	}

	static void SettingRows(GameObject list)
	{
		foreach (SettingAlert.SettingGroup group in new[] { SettingAlert.SettingGroup.FishOn, SettingAlert.SettingGroup.FishBite })
		{
			foreach (SettingAlert.SettingCategory category in Enum.GetValues(typeof(SettingAlert.SettingCategory)))
			{
				// FishBite has no AutoCamera row, so it has one row fewer than FishOn; rows are
				// named group then category, e.g. "FishOnAlarm".
				if (group == SettingAlert.SettingGroup.FishBite && category == SettingAlert.SettingCategory.AutoCamera) continue;
				SettingAlert row = Add<SettingAlert>(group.ToString() + category, list);
				row.group = group;
				row.category = category;
				row.dropdown = Add<Dropdown>("Dropdown", row.gameObject);
				row.dropdown.captionText = Label("Caption", row.dropdown.gameObject);
				// Alarm rows offer the alarm names, AlarmLength rows "1", "4" and "10", and every
				// other row "Off" and "On", so value 1 means On there.
				string[] options = category == SettingAlert.SettingCategory.Alarm ? alarms
					: category == SettingAlert.SettingCategory.AlarmLength ? new[] { "1", "4", "10" } : new[] { "Off", "On" };
				row.dropdown.options.AddRange(options.Select(o => new Dropdown.OptionData(o)));
				// The row receives the chosen option index, not its text.
				row.dropdown.onValueChanged.AddListener(row.SetValue);
			}
		}
	}

	static SettingList Settings(string name, GameObject parent)
	{
		// Hidden like the other views; the rows sit directly under the view, next to the "Color"
		// swatch.
		GameObject view = Make(name, parent, false);
		SettingList list = view.AddComponent<SettingList>();
		list.colorSwatch = Add<Image>("Color", view);
		SettingRows(view);
		return list;
	}

	static void Build()
	{
		// Managers, made in the order their Starts need each other
		ImageManager imageManager = Add<ImageManager>("ImageManager", null);
		ConnectionManager connectionManager = Add<ConnectionManager>("ConnectionManager", null);
		connectionManager.blankProfileTexture = Art("blankProfile");
		connectionManager.blankStringerTexture = Art("blankStringer");
		NotificationManager notificationManager = Add<NotificationManager>("NotificationManager", null);
		notificationManager.gameObject.AddComponent<AudioSource>();
		// Each list appends its suffix to every alarm name, keeping the alarm enum's order.
		notificationManager.fishOnAudioClips = alarms.Select(a => new AudioClip(a + "_FISHON")).ToList();
		notificationManager.fishBiteAudioClips = alarms.Select(a => new AudioClip(a + "_FISHBITE")).ToList();
		notificationManager.previewAudioClips = alarms.Select(a => new AudioClip(a + "_PREVIEW")).ToList();
		LocationManager locationManager = Add<LocationManager>("LocationManager", null);
		DeviceManager deviceManager = Add<DeviceManager>("DeviceManager", null);
		Add<BluetoothManager>("BluetoothManager", null);
		UIManager ui = Add<UIManager>("UIManager", null);

		// The device canvas: the scroll view of device panels, with the placeholder
		ui.deviceCanvas = Add<AnimatedUI>("DeviceCanvas", null);
		((RectTransform)ui.deviceCanvas.transform).sizeDelta = new Vector2(360, 640);
		// ScrollSnap sits on the same object as the ScrollRect, which it looks up in its Awake.
		ScrollRect devices = Add<ScrollRect>("Devices", ui.deviceCanvas.gameObject);
		devices.gameObject.AddComponent<ScrollSnap>();
		GameObject deviceParent = Make("DeviceParent", devices.gameObject);
		// DeviceParent is the scroll content, so panels added under it scroll together.
		devices.content = (RectTransform)deviceParent.transform;
		// The first panel is built directly under DeviceParent, renamed "invalid", and is also the
		// defaultDevice, so the scroll view holds one panel before any sensor appears.
		GameObject placeholder = DevicePanel();
		placeholder.name = "invalid";
		placeholder.transform.SetParent(deviceParent.transform, false);
		deviceManager.devicePrefab = GameObject.Prefab("Device", DevicePanel);
		deviceManager.defaultDevice = placeholder.GetComponent<Device>();
		deviceManager.deviceScrollRect = devices;
		deviceManager.deviceParent = deviceParent;

		// The menu canvas, off to the left at home
		ui.menuCanvas = Add<AnimatedUI>("MenuCanvas", null);
		RectTransform menu = (RectTransform)ui.menuCanvas.transform;
		menu.sizeDelta = new Vector2(360, 640);
		// Offset by its own width to the left; AnimatedUI keeps this as home in Awake, so
		// MoveToHome returns it here.
		menu.anchoredPosition = new Vector2(-360, 0);

		// The views, over the device view with the menu closed, every one hidden
		GameObject m = ui.deviceCanvas.gameObject;

		GameObject view = ui.weatherView = Make("Weather", m, false);
		Weather weather = view.AddComponent<Weather>();
		weather.locationText = Label("Location", view);
		weather.tempertureText = Label("Temperature", view);
		weather.weatherImage = Add<Image>("Icon", view);
		string[] types = Enum.GetNames(typeof(Weather.WeatherType));
		// One day and one night sprite per WeatherType name, in enum order, so an index taken from
		// the enum picks the matching sprite.
		weather.weatherDayImages = types.Select(t => Blank("Day" + t)).ToList();
		weather.weatherNightImages = types.Select(t => Blank("Night" + t)).ToList();
		weather.forecastContent = Make("Hours", view);
		weather.forecastPrefab = GameObject.Prefab("ForecastRow", () =>
		{
			GameObject row = Make("ForecastRow");
			WeatherForecast hour = row.AddComponent<WeatherForecast>();
			hour.timeText = Label("Time", row);
			hour.weatherIcon = Add<Image>("Icon", row);
			hour.tempertureText = Label("Temperature", row);
			return row;
		});

		view = ui.forecastView = Make("Forecast", m, false);
		Forecast forecast = view.AddComponent<Forecast>();
		// Each forecast bar stretches across the full width and from 10% to 90% of the height.
		Image Graph(string name)
		{
			Image bar = Add<Image>(name, view);
			((RectTransform)bar.transform).anchorMin = new Vector2(0, 0.1f);
			((RectTransform)bar.transform).anchorMax = new Vector2(1, 0.9f);
			return bar;
		}
		forecast.graphMorning = Graph("MorningBar");
		forecast.graphMorningText = Label("Morning", view);
		forecast.graphAfternoon = Graph("AfternoonBar");
		forecast.graphAfternoonText = Label("Afternoon", view);
		forecast.graphDusk = Graph("DuskBar");
		forecast.graphDuskText = Label("Dusk", view);
		forecast.moonOverheadText = Label("MoonOverhead", view);
		forecast.moonUnderfooText = Label("MoonUnderfoot", view);
		forecast.morningTide0Text = Label("MorningTide0", view);
		forecast.morningTide1Text = Label("MorningTide1", view);
		forecast.eveningTide0Text = Label("EveningTide0", view);
		forecast.eveningTide1Text = Label("EveningTide1", view);
		forecast.firstLightText = Label("FirstLight", view);
		forecast.lastLightText = Label("LastLight", view);
		forecast.locationText = Label("Location", view);

		view = ui.myStringerAddView = Make("MyStringerAdd", m, false);
		StringerEditor editor = view.AddComponent<StringerEditor>();
		editor.dateField = Field("Date", view);
		editor.speciesField = Field("Species", view);
		editor.weightField = Field("Weight", view);
		editor.locationField = Field("Location", view);
		editor.conditionsField = Field("Conditions", view);
		editor.lureBaitField = Field("LureBait", view);
		editor.notesField = Field("Notes", view);
		editor.picture = Add<Image>("Picture", view);
		editor.defaultPicture = Art("defaultStringerPicture");

		view = ui.myStringerView = Make("MyStringer", m, false);
		// The same StringerList is this view's component and connectionManager.stringerList;
		// Profile and ProfileEditor below are shared the same way.
		StringerList stringers = connectionManager.stringerList = view.AddComponent<StringerList>();
		stringers.content = Make("Catches", view);
		stringers.stringerEditor = editor;
		stringers.stringerPrefab = GameObject.Prefab("StringerRow", () =>
		{
			GameObject row = Make("StringerRow");
			Label("Text", row);
			Add<Image>("Picture", row);
			return row;
		});

		view = ui.profileView = Make("Profile", m, false);
		Profile profile = connectionManager.profile = view.AddComponent<Profile>();
		profile.photoImage = Add<Image>("Photo", view);
		profile.profileText = Label("Text", view);

		view = ui.profileEditView = Make("ProfileEdit", m, false);
		ProfileEditor profileEditor = connectionManager.profileEditor = view.AddComponent<ProfileEditor>();
		profileEditor.firstNameField = Field("FirstName", view);
		profileEditor.lastNameField = Field("LastName", view);
		profileEditor.cityField = Field("City", view);
		profileEditor.stateField = Field("State", view);
		profileEditor.emailField = Field("Email", view);
		profileEditor.usernameField = Field("Username", view);
		profileEditor.photoImage = Add<Image>("Photo", view);

		ui.loginView = Make("Login", m, false);
		Label("Text", ui.loginView, "Sign in with your catch log account");
		ui.registerView = Make("Register", m, false);
		Label("Text", ui.registerView, "Create a catch log account");

		ui.settingsView = Settings("Settings", m).gameObject;
		// Built like Settings, then given a DeviceDropdown on its own child, wired to this list
		// and to deviceManager.
		SettingList multi = Settings("MultiDeviceSettings", m);
		ui.multiDeviceSettingsView = multi.gameObject;
		DeviceDropdown deviceDropdown = Add<DeviceDropdown>("Dropdown", multi.gameObject);
		deviceDropdown.settingsList = multi;
		deviceDropdown.deviceManager = deviceManager;
		deviceDropdown.dropdown = deviceDropdown.gameObject.AddComponent<Dropdown>();
		deviceDropdown.dropdown.captionText = Label("Caption", deviceDropdown.gameObject);
		deviceDropdown.dropdown.onValueChanged.AddListener(deviceDropdown.OnValueChanged);

		ui.changeLocationView = Make("ChangeLocation", m, false);
		// Ending an edit of the Zip field passes its text to SetLocation, so "set
		// ChangeLocation/Zip N" in Host starts a lookup.
		Field("Zip", ui.changeLocationView, locationManager.SetLocation);

		ui.infoView = Make("Info", m, false);
		Label("Text", ui.infoView, "Clip the sensor to the rod; set the bite and fish-on lines on the device view.");

		view = ui.myDevicesView = Make("MyDevices", m, false);
		DeviceList deviceList = Add<DeviceList>("List", view);
		deviceList.deviceManager = deviceManager;
		deviceList.scrollRect = view.AddComponent<ScrollRect>();
		// The list's own object serves as its content.
		deviceList.content = deviceList.gameObject;
		deviceList.noDeviceMessage = Label("NoDevice", view, "No device connected");
		deviceList.devicePrefab = GameObject.Prefab("DeviceRow", () =>
		{
			GameObject row = Make("DeviceRow");
			DeviceInList inList = row.AddComponent<DeviceInList>();
			inList.nameText = Label("Name", row);
			inList.idText = Label("Id", row);
			inList.pattern = Add<Image>("Color", row);
			// The colour image carries the "UIColor" tag, and "Forget" is an empty child with no
			// component.
			inList.pattern.tag = "UIColor";
			Make("Forget", row);
			return row;
		});

		view = ui.goProView = Make("GoPro", m, false);
		GoPro goPro = notificationManager.goPro = view.AddComponent<GoPro>();
		// Ending an edit of either field stores it through GoPro's setters.
		goPro.passwordField = Field("Password", view, goPro.SetPassword);
		goPro.recordLengthField = Field("RecordLength", view, goPro.SetRecordLength);

		ui.colorPicker = Add<ColorPicker>("ColorPicker", m);
		// The picker's object is deactivated after Add, unlike the views made inactive by Make.
		ui.colorPicker.gameObject.SetActive(false);
	}
}
