using UnityEngine;
using UnityEngine.UI;

// The action camera's settings; the getters read PlayerPrefs, so they work before the screen was shown
public class GoPro : MonoBehaviour
{
	public InputField passwordField;
	public InputField recordLengthField;

	void OnEnable()
	{
		passwordField.text = GetPassword();
		recordLengthField.text = GetRecordLength().ToString();
	}

	public void SetPassword(string password)
	{
		PlayerPrefs.SetString("GoProPassword", password);
	}

	// Seconds to record; bad text counts as 0
	public void SetRecordLength(string length)
	{
		int.TryParse(length, out int seconds);
		PlayerPrefs.SetInt("GoProRecordLength", seconds);
	}

	public string GetPassword()
	{
		return PlayerPrefs.GetString("GoProPassword", string.Empty);
	}

	// 0 records until the alert is answered NO
	public int GetRecordLength()
	{
		return PlayerPrefs.GetInt("GoProRecordLength", 0);
	}

	public bool GoProConfigured()
	{
		return GetPassword() != string.Empty;
	}
}
