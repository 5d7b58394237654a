/*
 * Shows the signed-in user's photo and a name, location and email text taken from
 * ConnectionManager, refreshing the text on the first Update after the object is re-enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class Profile : MonoBehaviour {

	public Image photoImage;
	public Text profileText;

	/* references */
	private ConnectionManager connectionManager;

	// Use this for initialization
	void Start () {
		this.connectionManager = GameObject.Find("ConnectionManager").GetComponent<ConnectionManager>();
		this.photoImage.sprite = this.connectionManager.GetProfileSprite();
	}
	
	private bool refreshData;
	/// <summary>
	/// Disabling flags a refresh, so the text is rebuilt the next time Update runs.
	/// </summary>
	void OnDisable() {
		this.refreshData = true;
	}
	
	// Update is called once per frame
	void Update () {
		if (this.refreshData) {
			this.refreshData = false;
			this.Refresh();
		}

		// The photo is reassigned every frame so a sprite loaded later still appears.
		this.photoImage.sprite = this.connectionManager.GetProfileSprite();
	}

	public void Refresh() {
		this.profileText.text = "Loading...";
		// Without a manager the text stays "Loading..." and Update retries on the next frame.
		if (this.connectionManager) {
			this.photoImage.sprite = this.connectionManager.GetProfileSprite();
			this.profileText.text = "" + this.connectionManager.GetProfileFirstName() + " " + this.connectionManager.GetProfileLastName() + "\n"
			+ this.connectionManager.GetProfileCity() + ", " + this.connectionManager.GetProfileState() + "\n" + this.connectionManager.GetProfileEmail();
		} else {
			this.refreshData = true;
		}
	}
}
