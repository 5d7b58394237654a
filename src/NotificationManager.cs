/*
 * Raises bite and fish-on alerts for monitored devices: each one plays a clip and may vibrate,
 * flash and show the device, and a fish-on also asks a YES/NO question through the Android plugin
 * class, whose answer returns through AlertResponse. Per-device settings are read from PlayerPrefs
 * under keys made of the deviceID, a colon, then the group and category names. The fishOnAllowed
 * flag and two cooldown timers, counted down in Update, hold back repeated alerts; a pending
 * fish-on blocks bite alerts and further foreground fish-on alerts until FishOnCallback or
 * AllowFishOn clears it. When focus is lost, settings and camera details pass to the plugin and
 * in-app alerts are suppressed until focus returns.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NotificationManager : MonoBehaviour {

	/* light sounds */
	public List<AudioClip> fishOnAudioClips;
	/// <summary>
	/// Clip lists indexed by the stored alarm number; GetAlertSound picks one list by alert length
	/// (10, 1, or anything else for preview).
	/// </summary>
	public List<AudioClip> fishBiteAudioClips;
	public List<AudioClip> previewAudioClips;
	/* end of section */

	public GoPro goPro;
	/// <summary>
	/// Set after the camera-on requests finish and cleared after the camera-off request.
	/// </summary>
	private bool goProRecording;

	private AudioSource audioSource;
	/// <summary>
	/// Kept after the alert is answered, so a later alert without a callback still has it cleared
	/// to null by Alert.
	/// </summary>
	private System.Action<int> alertCallback;
	private System.Action<string> datePickerCallback;
	private bool showingAlert = false;
	private bool showingDatePicker = false;
	/// <summary>
	/// False while a fish-on question is pending; FishBite and foreground FishOn do nothing until
	/// FishOnCallback or AllowFishOn sets it back.
	/// </summary>
	private bool fishOnAllowed = true;
	/// <summary>
	/// Seconds left before another bite alert may sound; Update counts it down until it drops below
	/// zero and then leaves it there.
	/// </summary>
	private float fishBiteCooldown = 0f;
	private float fishOnCooldown = 0f;
	/// <summary>
	/// Shared by all running Vibrate coroutines; any new Vibrate resets it to false.
	/// </summary>
	private bool abortVibrate = false;
	/// <summary>
	/// Device whose fish-on question is awaiting an answer, read by FishOnCallback.
	/// </summary>
	private Device fishOnDevice;

	private int alertLengthBite;
	private int alertLengthOn;

	private bool vibrate;
	private bool flash;

	/// <summary>
	/// False while the app is out of focus, so Alert drops requests instead of queueing them.
	/// </summary>
	private bool alertsAllowed = true;

	/* references */
	private ConnectionManager connectionManager;
	private DeviceManager deviceManager;
	private UIManager uiManager;

	// Use this for initialization
	void Start () {
		this.connectionManager = GameObject.Find("ConnectionManager").GetComponent<ConnectionManager>();
		this.deviceManager = GameObject.Find("DeviceManager").GetComponent<DeviceManager>();
		this.uiManager = GameObject.Find("UIManager").GetComponent<UIManager>();
		this.audioSource = this.GetComponent<AudioSource> ();

		StartCoroutine(this.UnpackAudio());
	}
	
	// Update is called once per frame
	void Update () {
		// Counting stops once the value is negative, e.g. 0.5 with a 0.6 s frame becomes -0.1 and
		// stays there until reset.
		this.fishBiteCooldown = (this.fishBiteCooldown < 0) ? this.fishBiteCooldown : (this.fishBiteCooldown - Time.deltaTime);
		this.fishOnCooldown = (this.fishOnCooldown < 0) ? this.fishOnCooldown : (this.fishOnCooldown - Time.deltaTime);
	}

	/// <summary>
	/// Losing focus pushes the current settings to the plugin per device and holds alerts;
	/// regaining focus tells the plugin and re-enables alerts.
	/// </summary>
	void OnApplicationFocus(bool focus) {
		if (!focus) {
			List<Device> devices = this.deviceManager.GetDevices();
			foreach (Device device in devices) {
				float fishOnThreshold = this.deviceManager.GetFishOnThreshold(device);
				float fishBiteThreshold = this.deviceManager.GetFishBiteThreshold(device);
				string fishOnAlert = this.GetAlertFile(device, SettingAlert.SettingGroup.FishOn);
				string fishBiteAlert = this.GetAlertFile(device, SettingAlert.SettingGroup.FishBite);
				float sensitivity = this.deviceManager.GetSensitivity(device);
				bool active = !this.deviceManager.IsPaused(device);

				using(AndroidJavaClass jc = new AndroidJavaClass("com.daldatia.androidplugin.Plugin")) {
					// Inactive means the device is paused in DeviceManager.
					object[] args = new object[] { device.deviceID, fishOnThreshold, fishBiteThreshold, fishOnAlert, fishBiteAlert, sensitivity, active };
					jc.CallStatic("SetAlertMessage", args);
				}
			}

			using(AndroidJavaClass jc = new AndroidJavaClass("com.daldatia.androidplugin.Plugin")) {
				object[] args = new object[] { this.goPro.GetPassword(), this.goPro.GetRecordLength(), this.goPro.GoProConfigured() };
				jc.CallStatic("SetGoPro", args);
			}

			this.alertsAllowed = false;
			// Holds both alert kinds for about 2 s of counted frames after the app is active
			// again.
			this.fishBiteCooldown = 2f;
			this.fishOnCooldown = 2f;
		} else {
			using (AndroidJavaClass jc = new AndroidJavaClass("com.daldatia.androidplugin.Plugin")) {
				jc.CallStatic("MovedToForeground", new object[] {});
			}

			this.alertsAllowed = true;
		}
	}

	/* Alerts */
	public void Alert(string title, string message, string yesButton = "Ok", string noButton = "", System.Action<int> callback = null) {

		// A second request while one is showing, or while in the background, is dropped and its
		// callback never runs.
		if (!this.showingAlert && this.alertsAllowed) {
			this.showingAlert = true;
			this.alertCallback = callback;
			
			using(AndroidJavaClass jc = new AndroidJavaClass("com.daldatia.androidplugin.Plugin"))
			{
				object[] args = new object[] { title, message, yesButton, noButton };
				jc.CallStatic("AlertMessage", args);
			}
		}
	}

	public void AlertResponse(string alertResult) {
		this.showingAlert = false;
		// "true" maps to 1, "false" to 0 and any other string to -1, so callbacks must treat -1 as
		// neither answer.
		int result = -1;
		if (alertResult == "true") {
			result = 1;
		} else if (alertResult == "false") {
			result = 0;
		}
		if (this.alertCallback != null) {
			this.alertCallback(result);
		}
	}

	/* Date picker */
	public void DatePicker(System.Action<string> callback) {
		// Requests made while a picker is open are ignored and keep the first callback.
		if (!this.showingDatePicker) {
			this.showingDatePicker = true;
			this.datePickerCallback = callback;

			using(AndroidJavaClass jc = new AndroidJavaClass("com.daldatia.androidplugin.Plugin")) {
				jc.CallStatic("DatePicker");
			}
		}
	}

	public void DatePickerResponse(string result) {
		// Assumes DatePicker ran first so the callback is set.
		this.datePickerCallback(result);
		this.showingDatePicker = false;
	}

	/* FISH BITE */
	public void FishBite(Device device) {
		if (this.fishOnAllowed && this.fishBiteCooldown <= 0) {

			int alertLength = this.GetAlertLength(device, SettingAlert.SettingGroup.FishBite);
			// Cooldown in seconds equals the alert length, e.g. the default 1 blocks the next bite
			// for about one second.
			this.fishBiteCooldown = alertLength;

			this.audioSource.clip = this.GetAlertSound(device, SettingAlert.SettingGroup.FishBite, alertLength);
			this.audioSource.Play();

			StartCoroutine(this.Popup(device, alertLength));

			// Vibration and flash each run for alertLength seconds, matching the popup.
			if (this.ShouldVibrate(device, SettingAlert.SettingGroup.FishBite)) {
				StartCoroutine(this.Vibrate(alertLength));
			}

			if (this.ShouldFlash(device, SettingAlert.SettingGroup.FishBite)) {
				this.FlashLight(alertLength);
			}

			this.deviceManager.ShowDevice(device, true);
		}
	}

	/// <summary>
	/// Releases the fish-on hold without going through the question's answer.
	/// </summary>
	public void AllowFishOn() {
		this.fishOnAllowed = true;
	}

	/* FISH ON */

	private void GotoSignIn(int result) {
		if (result == 1) {
			this.uiManager.SetOpenAfterLogin(2);
			this.uiManager.OpenLogin();
		} 
	}

	/// <summary>
	/// Any answer stops sound and vibration and hides the popup; YES opens the stringer editor (or
	/// asks to sign in), anything else resumes the device and turns the camera off.
	/// </summary>
	private void FishOnCallback(int result) {
		this.audioSource.Stop();
		this.abortVibrate = true;
		this.fishOnAllowed = true;
		this.deviceManager.HidePopup(this.fishOnDevice);
		if (result == 1) {
			bool autoDirectToCamera = this.ShouldLaunchCamera(this.fishOnDevice, SettingAlert.SettingGroup.FishOn);
			if (this.connectionManager.IsLoggedIn()) {
				if (autoDirectToCamera) {
					this.uiManager.OpenEditStringerWithCamera();
				} else {
					this.uiManager.OpenEditStringer();
				}
			} else {
				// GotoSignIn opens login only on YES.
				this.Alert("Alert", "In order to submit a fish, please sign in.", "YES", "NO", this.GotoSignIn);
			}
		} else {
			this.deviceManager.Resume(this.fishOnDevice);
			if (this.goPro.GoProConfigured()) {
				StartCoroutine(this.TurnOffGoPro(0));
			}
		}
	}

	/// <summary>
	/// A background fish-on skips sound, vibration, cooldown and the fishOnAllowed check and only
	/// asks the question; Alert still drops it while alertsAllowed is false.
	/// </summary>
	public void FishOn(Device device, bool backgroundFishOn = false) {
		if (backgroundFishOn) {
			this.fishOnAllowed = false;
			this.fishOnDevice = device;
			this.deviceManager.ShowDevice(device, false);
			this.Alert("Alert", "Did you catch a fish?", "YES", "NO", this.FishOnCallback);
		} else if (this.fishOnAllowed && this.fishOnCooldown <= 0) {

			int alertLength = this.GetAlertLength(device, SettingAlert.SettingGroup.FishOn);

			this.audioSource.clip = this.GetAlertSound(device, SettingAlert.SettingGroup.FishOn, alertLength);
			this.audioSource.Play();

			if (this.ShouldVibrate(device, SettingAlert.SettingGroup.FishOn)) {
				StartCoroutine(this.Vibrate(alertLength));
			}

			if (this.ShouldFlash(device, SettingAlert.SettingGroup.FishOn)) {
				this.FlashLight(alertLength);
			}

			// Set before Alert so the callback, which may run later, finds the device.
			this.fishOnAllowed = false;
			this.fishOnDevice = device;

			this.deviceManager.ShowDevice(device, true);

			this.Alert("Alert", "Did you catch a fish?", "YES", "NO", this.FishOnCallback);

			if (this.goPro.GoProConfigured()) {
				StartCoroutine(this.TurnOnGoPro());
			}
		}
	}

	/// <summary>
	/// Length 4 selects the preview clip list.
	/// </summary>
	public void Preview(Device device, SettingAlert.SettingGroup group) {
		this.audioSource.clip = this.GetAlertSound(device, group, 4);
		this.audioSource.Play();
	}

	public void StopPreview() {
		this.audioSource.Stop();
	}

	/* CONFIG */
	private AudioClip GetAlertSound(Device device, SettingAlert.SettingGroup group, int length) {
		
		// Key example: deviceID "A1" in group FishOn gives "A1:FishOnAlarm"; a missing key gives
		// alarm 0.
		string sound = device.deviceID + ":" + group.ToString() + SettingAlert.SettingCategory.Alarm.ToString();
		int alarm = PlayerPrefs.GetInt(sound, 0);

		List<AudioClip> audioClips;
		// Only 10 and 1 select the fish-on and bite lists, so the stored length decides the clip
		// set.
		if (length == 10) { // fish on
			audioClips = this.fishOnAudioClips;
		} else if (length == 1) { // fish bite
			audioClips = this.fishBiteAudioClips;
		} else {
			audioClips = this.previewAudioClips;
		}

		return audioClips[alarm];
	}

	private int GetAlertLength(Device device, SettingAlert.SettingGroup group) {
		// Fish-on defaults to 10 seconds and every other group to 1.
		int defaultValue = (group == SettingAlert.SettingGroup.FishOn) ? 10 : 1;
		string key = device.deviceID + ":" + group.ToString() + SettingAlert.SettingCategory.AlarmLength.ToString();
		return PlayerPrefs.GetInt(key, defaultValue);
	}

	private string GetAlertFile(Device device, SettingAlert.SettingGroup group) {
		string sound = device.deviceID + ":" + group.ToString() + SettingAlert.SettingCategory.Alarm.ToString();
		int alarm = PlayerPrefs.GetInt(sound, 0);

		string alertFile = string.Empty;
		if (Application.platform == RuntimePlatform.Android) {
			// The alarm number is cast to SettingAlarm, so the file name is that enum member's
			// name plus a suffix.
			alertFile = "/Data/Raw/" + ((SettingAlert.SettingAlarm)alarm).ToString();
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			alertFile = Application.persistentDataPath + "/" + ((SettingAlert.SettingAlarm)alarm).ToString();
		} else {
			alertFile = ((SettingAlert.SettingAlarm)alarm).ToString(); 
		}

		/* check length */
		int alertLength = this.GetAlertLength(device, group);
		// Suffix comes from the stored length: 1 gives _FISHBITE, 4 gives _PREVIEW, any other
		// value _FISHON.
		if (alertLength == 1) {
			alertFile += "_FISHBITE.mp3";
		} else if (alertLength == 4) {
			alertFile += "_PREVIEW.mp3";
		} else {
			alertFile += "_FISHON.mp3";
		}

		return alertFile;
	}

	private bool ShouldVibrate(Device device, SettingAlert.SettingGroup group) {
		string vibrate = device.deviceID + ":" + group.ToString() + SettingAlert.SettingCategory.Vibrate.ToString();
		return PlayerPrefs.GetInt(vibrate, 0) == 1;
	}

	private bool ShouldFlash(Device device, SettingAlert.SettingGroup group) {
		string flash = device.deviceID + ":" + group.ToString() + SettingAlert.SettingCategory.Flash.ToString();
		return PlayerPrefs.GetInt(flash, 0) == 1;
	}

	private bool ShouldLaunchCamera(Device device, SettingAlert.SettingGroup group) {
		string camera = device.deviceID + ":" + group.ToString() + SettingAlert.SettingCategory.AutoCamera.ToString();
		return PlayerPrefs.GetInt(camera, 0) == 1;
	}

	/* Actions */
	private IEnumerator Popup(Device device, int length) {
		this.deviceManager.ShowPopup(device);
		yield return new WaitForSeconds(length);
		this.deviceManager.HidePopup(device);
	}

	private IEnumerator Vibrate(int length) {
		// Vibrates once per second for length seconds unless FishOnCallback sets the abort flag
		// between pulses.
		this.abortVibrate = false;
		while (length > 0) {
			if (this.abortVibrate) {
				break;
			} else {
				Handheld.Vibrate();
				yield return new WaitForSeconds(1);
				length--;
			}
		}
	}

	private void FlashLight(int length) {
		using (AndroidJavaClass jc = new AndroidJavaClass("com.daldatia.androidplugin.Plugin")) {
			jc.CallStatic("FlashLight", new object[] { length });
		}
	}

	/// <summary>
	/// Copies the bundled alert files from the app's assets into persistentDataPath, one request at
	/// a time.
	/// </summary>
	private IEnumerator UnpackAudio() {
		string[] audioFiles = {
			"AlarmAlert_FISHBITE.mp3",
			"AlarmAlert_FISHON.mp3",
			"AlarmAlert_PREVIEW.mp3",
			"AnnoyingAlarm_FISHBITE.mp3",
			"AnnoyingAlarm_FISHON.mp3",
			"AnnoyingAlarm_PREVIEW.mp3",
			"FirePager_FISHBITE.mp3",
			"FirePager_FISHON.mp3",
			"FirePager_PREVIEW.mp3",
			"PagerBeeps_FISHBITE.mp3",
			"PagerBeeps_FISHON.mp3",
			"PagerBeeps_PREVIEW.mp3",
			"PoliceSiren_FISHBITE.mp3",
			"PoliceSiren_FISHON.mp3",
			"PoliceSiren_PREVIEW.mp3",
			"SchoolFire_FISHBITE.mp3",
			"SchoolFire_FISHON.mp3",
			"SchoolFire_PREVIEW.mp3",
			"ShipBrass_FISHBITE.mp3",
			"ShipBrass_FISHON.mp3",
			"ShipBrass_PREVIEW.mp3",
			"SirenNoise_FISHBITE.mp3",
			"SirenNoise_FISHON.mp3",
			"SirenNoise_PREVIEW.mp3",
			"SmokeAlarm_FISHBITE.mp3",
			"SmokeAlarm_FISHON.mp3",
			"SmokeAlarm_PREVIEW.mp3",
			"WeatherAlert_FISHBITE.mp3",
			"WeatherAlert_FISHON.mp3",
			"WeatherAlert_PREVIEW.mp3",
			"WoopWoop_FISHBITE.mp3",
			"WoopWoop_FISHON.mp3",
			"WoopWoop_PREVIEW.mp3",
		};

		// While any file is missing, all are unpacked again; a failed read writes nothing.
		if (!System.Array.TrueForAll(audioFiles, file => File.Exists(Application.persistentDataPath + "/" + file))) {
			foreach (string fileName in audioFiles) {
				/* fetch file data */
				WWW www = new WWW("jar:file://" + Application.dataPath + "!/assets/" + fileName);
				yield return www;
				
				// A file whose read fails is skipped and the loop continues.
				if (string.IsNullOrEmpty(www.error)) {
					File.WriteAllBytes(Application.persistentDataPath + "/" + fileName, www.bytes);
				}
			}
		}
	}

	/* GO PRO */
	private IEnumerator TurnOnGoPro() {
		string password = this.goPro.GetPassword();

		/* bacpac on */
		WWW www = new WWW("http://10.5.5.9/bacpac/PW?t=" + password + "&p=%01");
		// Each request is awaited before the next is sent; errors are not checked.
		yield return www;
			/* camera mode */
		www = new WWW("http://10.5.5.9/camera/CM?t=" + password + "&p=%00");
		yield return www;
			/* camera on */
		www = new WWW("http://10.5.5.9/bacpac/SH?t=" + password + "&p=%01");
		yield return www;

		int recordLength = this.goPro.GetRecordLength();
		// A record length of 0 leaves the camera running until a NO answer turns it off.
		if (recordLength != 0) {
			StartCoroutine(this.TurnOffGoPro(recordLength));
		}

		this.goProRecording = true;
	}
	
	private IEnumerator TurnOffGoPro(int delay) {
		// A delay of 0 sends the off request right away.
		if (delay > 0) {
			yield return new WaitForSeconds(delay);
		}

		string password = this.goPro.GetPassword();

		/* camera off */
		WWW www = new WWW("http://10.5.5.9/bacpac/SH?t=" + password + "&p=%00");
		yield return www;

		this.goProRecording = false;
	}
}
