/*
 * Switches the app between its screens. Most Open methods first slide the menu closed and hide
 * every view, then activate one view, so only that view shows. The menuOpen flag tracks whether
 * the menu and device canvases are slid over, and both move together over 0.35 seconds. For login,
 * openAfterLogin records where to go once login succeeds, and OpenAfterLogin uses it and then
 * clears it. The color picker remembers its device and sends the chosen color back to whichever
 * settings or device list is still active.
 */
using UnityEngine;

// The UI manager is a singleton used to control which screen is showing at any given time
public class UIManager : MonoBehaviour
{
	// Views
	public AnimatedUI deviceCanvas;
	public AnimatedUI menuCanvas;
	public GameObject weatherView;
	public GameObject forecastView;
	public GameObject myStringerView;
	public GameObject myStringerAddView;
	public GameObject profileView;
	public GameObject profileEditView;
	public GameObject loginView;
	public GameObject registerView;
	public GameObject settingsView;
	public GameObject multiDeviceSettingsView;
	public GameObject changeLocationView;
	public GameObject infoView;
	public GameObject myDevicesView;
	public GameObject goProView;
	public ColorPicker colorPicker;
	/// <summary>
	/// Set by OpenColorPicker so that HideColorPicker can tell the device list which device's color
	/// changed.
	/// </summary>
	Device colorPickerDevice;

	// UI state
	bool menuOpen;

	// Cached manager references
	ConnectionManager connectionManager;
	LocationManager locationManager;
	DeviceManager deviceManager;
	NotificationManager notificationManager;
	/// <summary>
	/// 1 opens My Stringer, 2 opens the stringer editor, and any other value, including the default
	/// 0, opens the profile.
	/// </summary>
	int openAfterLogin;
	
	// Use this for initialization
	void Start ()
	{
		// Cache manager references
		connectionManager = GameObject.Find("ConnectionManager").GetComponent<ConnectionManager>();
		locationManager = GameObject.Find("LocationManager").GetComponent<LocationManager>();
		deviceManager = GameObject.Find("DeviceManager").GetComponent<DeviceManager>();
		notificationManager = GameObject.Find("NotificationManager").GetComponent<NotificationManager>();
		
		// Start by showing the device view
		ShowDevice();
	}

	/// <summary>
	/// The device and menu canvases are not touched here, because they are moved on and off screen
	/// rather than deactivated.
	/// </summary>
	void HideAllViews()
	{
		weatherView.SetActive(false);
		forecastView.SetActive(false);
		myStringerView.SetActive(false);
		myStringerAddView.SetActive(false);
		profileView.SetActive(false);
		profileEditView.SetActive(false);
		loginView.SetActive(false);
		registerView.SetActive(false);
		settingsView.SetActive(false);
		multiDeviceSettingsView.SetActive(false);
		changeLocationView.SetActive(false);
		infoView.SetActive(false);
		myDevicesView.SetActive(false);
		goProView.SetActive(false);
		colorPicker.gameObject.SetActive(false);
	}

	public bool IsDeviceVisible()
	{
		// Only the weather and forecast panels and the menu position are checked, so other open
		// views do not make this false.
		return (!weatherView.activeSelf && !forecastView.activeSelf && !menuCanvas.IsCentered());
	}

	// Show the device view and hide all other UI components
	public void ShowDevice(int targetDeviceIndex = -1)
	{
		CloseMenu();
		HideAllViews();
		deviceManager.ShowDevice(targetDeviceIndex, false, true);
	}

	public void ShowDevice(Device device)
	{
		CloseMenu();
		HideAllViews();
		deviceManager.ShowDevice(device, false);
	}

	// Open the menu if it is not already open
	public void OpenMenu()
	{
		// Opening the menu over the single-device settings view also stops any notification
		// preview playing there.
		if (!menuOpen)
		{
			menuOpen = true;
			menuCanvas.MoveToCenter(0.35f);
			deviceCanvas.MoveToRight(0.35f);
			if(settingsView.activeSelf)
			{
				notificationManager.StopPreview();
			}
		}
	}

	public void OpenWeather()
	{
		CloseMenu();
		HideAllViews();
		weatherView.SetActive(true);
	}

	public void OpenForecast()
	{
		CloseMenu();
		HideAllViews();
		forecastView.SetActive(true);
	}

	public void CloseMenu()
	{
		if (menuOpen)
		{
			menuOpen = false;
			menuCanvas.MoveToHome(0.35f);
			deviceCanvas.MoveToHome(0.35f);
		}
	}

	public void ReturnToLogin()
	{
		OpenLogin();
	}

	public void OpenLoginOrMyStringer()
	{
		if(connectionManager.IsLoggedIn()) 
		{
			OpenMyStringer();
		}
		else
		{
			// Record the target first so that a successful login lands on My Stringer rather than
			// the profile.
			SetOpenAfterLogin(1);
			OpenLogin();
		}
	}

	public void OpenMyStringer()
	{
		CloseMenu();
		HideAllViews();
		myStringerView.SetActive(true);
	}

	public void OpenMyStringerAndEditor()
	{
		// Unlike OpenMyStringer, this neither closes the menu nor hides other views, so the list
		// is shown beneath whatever is already active.
		myStringerView.SetActive(true);
	}

	public void OpenLoginOrProfile()
	{
		if (connectionManager.IsLoggedIn())
		{
			OpenProfile();
		}
		else
		{
			OpenLogin();
		}
	}

	public void OpenProfile()
	{
		CloseMenu();
		HideAllViews();
		profileView.SetActive(true);
	}

	public void OpenProfileAndEditor()
	{
		// Like OpenMyStringerAndEditor, this leaves the current views active and only turns on the
		// profile view.
		profileView.SetActive(true);
	}

	public void OpenSettings()
	{
		CloseMenu();
		HideAllViews();
		// Exactly one device uses the single-device settings view; zero or several devices use the
		// multi-device view.
		if (deviceManager.GetNumDevices() == 1)
		{
			settingsView.SetActive(true);
		}
		else
		{
			multiDeviceSettingsView.SetActive(true);
		}
	}

	public void OpenInfo()
	{
		CloseMenu();
		HideAllViews();
		infoView.SetActive(true);
	}

	public void OpenColorPicker(Device targetDevice)
	{
		// Other views are not hidden here, which lets HideColorPicker later find the view the
		// picker was opened from.
		colorPickerDevice = targetDevice;
		colorPicker.gameObject.SetActive(true);
		colorPicker.targetDevice = targetDevice;
	}

	public void HideColorPicker(Color newColor)
	{
		colorPicker.gameObject.SetActive(false);
		// Checked in this order, and the color is forwarded to the first active view; if none of
		// the three is active, the color is dropped.
		if(multiDeviceSettingsView.activeSelf)
		{
			multiDeviceSettingsView.GetComponentInChildren<SettingList>().UpdateDeviceColor(newColor);
		}
		else if(settingsView.activeSelf)
		{
			settingsView.GetComponentInChildren<SettingList>().UpdateDeviceColor(newColor);
		}
		else if(myDevicesView.activeSelf)
		{
			myDevicesView.GetComponentInChildren<DeviceList>().UpdateDeviceColor(colorPickerDevice, newColor);
		}
	}

	public void OpenMyDevices()
	{
		CloseMenu();
		HideAllViews();
		myDevicesView.SetActive(true);
	}

	public void OpenGoPro()
	{
		CloseMenu();
		HideAllViews();
		goProView.SetActive(true);
	}

	public void OpenWebsite()
	{
		Application.OpenURL("http://www.product-site.example");
	}

	public void OpenFeedback()
	{
		Application.OpenURL("http://www.product-site.example/contact");
	}

	public void OpenHelp()
	{
		Application.OpenURL("http://www.product-site.example/works");
	}

	public void OpenChangeLocation()
	{
		// The change-location panel is an overlay that is toggled without hiding the other views.
		changeLocationView.SetActive(true);
	}

	public void CloseChangeLocation()
	{
		changeLocationView.SetActive(false);
	}

	public void SetGPSLocation()
	{
		locationManager.Refresh();
	}

	public void OpenEditStringer()
	{
		CloseMenu();
		HideAllViews();
		myStringerAddView.SetActive(true);
	}

	public void OpenEditStringerWithCamera()
	{
		CloseMenu();
		HideAllViews();
		myStringerAddView.SetActive(true);
		// The editor component sits on the add view itself, which has just been activated.
		StringerEditor stringerEditor = myStringerAddView.GetComponent<StringerEditor>();
		stringerEditor.AutoLaunchCamera();
	}

	public void OpenLogin()
	{
		CloseMenu();
		HideAllViews();
		loginView.SetActive(true);
	}

	public void SetOpenAfterLogin(int target)
	{
		openAfterLogin = target;
	}

	public void OpenAfterLogin()
	{
		if(openAfterLogin == 1)
		{
			OpenMyStringer();
		}
		else if(openAfterLogin == 2)
		{
			OpenEditStringer();
		}
		else
		{
			OpenProfile();
		}
		// Cleared so that a later login that never called SetOpenAfterLogin goes to the profile.
		openAfterLogin = 0;
	}

	public void OpenRegister()
	{
		CloseMenu();
		HideAllViews();
		registerView.SetActive(true);
	}

	public void OpenEditProfile()
	{
		CloseMenu();
		HideAllViews();
		profileEditView.SetActive(true);
	}
}
