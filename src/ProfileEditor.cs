/*
 * Copies the profile between ConnectionManager and six input fields plus a photo: Refresh fills
 * the fields each time the view is enabled, and Save hands every field back through SetProfile,
 * then opens the profile view through UIManager.
 */
using UnityEngine;
using UnityEngine.UI;

// Edits the profile that ConnectionManager holds
public class ProfileEditor : MonoBehaviour
{
	public InputField firstNameField;
	public InputField lastNameField;
	public InputField cityField;
	public InputField stateField;
	public InputField emailField;
	public InputField usernameField;
	public Image photoImage;

	void OnEnable()
	{
		Refresh();
	}

	// Found here, not in Start: Refresh may run before this view was ever shown
	public void Refresh()
	{
		ConnectionManager connectionManager = GameObject.Find("ConnectionManager").GetComponent<ConnectionManager>();
		firstNameField.text = connectionManager.GetProfileFirstName();
		lastNameField.text = connectionManager.GetProfileLastName();
		cityField.text = connectionManager.GetProfileCity();
		stateField.text = connectionManager.GetProfileState();
		emailField.text = connectionManager.GetProfileEmail();
		usernameField.text = connectionManager.GetProfileUsername();
		photoImage.sprite = connectionManager.GetProfileSprite();
	}

	public void Save()
	{
		ConnectionManager connectionManager = GameObject.Find("ConnectionManager").GetComponent<ConnectionManager>();
		// The photo goes back as photoImage.sprite stands, which Refresh last set from the
		// manager.
		connectionManager.SetProfile(firstNameField.text, lastNameField.text, cityField.text, stateField.text,
			emailField.text, usernameField.text, photoImage.sprite);
		GameObject.Find("UIManager").GetComponent<UIManager>().OpenProfile();
	}
}
