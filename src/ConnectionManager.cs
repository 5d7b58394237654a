/*
 * Keeps the signed-in user's session. It builds an HTTP Basic token and saves it in PlayerPrefs,
 * and on start it reuses a saved token to log in silently. Login runs a chain of coroutines:
 * GetUser, then GetProfile, then GetStringer. Each sends the token as the Authorization header and
 * fills the cached profile fields, profile sprite and catch list, which UI components read back
 * through getters and refresh. The silent flag decides whether failures raise alerts and whether
 * the UI moves on after success. The class also starts the Facebook SDK and reports its login
 * state through a callback.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using Facebook.Unity;

public class ConnectionManager : MonoBehaviour
{
	/// <summary>
	/// The user, profile and catches requests all carry the same Authorization header; the two
	/// image bases are prefixes that get a server-supplied file name appended.
	/// </summary>
	const string loginURL = "https://catchlog.example/user";
	const string profileURL = "https://catchlog.example/profile";
	const string catchesURL = "https://catchlog.example/catches";
	const string imageURL = "http://catchlog.example/assets/img/users/";
	const string catchImageURL = "http://catchlog.example/assets/img/catches/";

	public Texture2D blankProfileTexture;
	public Texture2D blankStringerTexture;

	public Profile profile;
	public ProfileEditor profileEditor;
	public StringerList stringerList;

    private NotificationManager notificationManager;
    private ImageManager imageManager;
    private UIManager uiManager;
	/// <summary>
	/// The full header value as sent ("Basic " plus Base64), or empty when none is saved; persisted
	/// under the PlayerPrefs key "Token".
	/// </summary>
	private string token;
	private bool loggedIn = false;
	/// <summary>
	/// Guards Login so that only one GetUser coroutine runs at a time; GetUser clears it on every
	/// path when it finishes.
	/// </summary>
	private bool attemptingLogin = false;
	/// <summary>
	/// Starts true so that an automatic login from a saved token fails quietly; CreateToken sets it
	/// false so alerts and navigation follow a user-driven login, and nothing here sets it back.
	/// </summary>
	private bool silent = true;
    private Image profileImage;
	/// <summary>
	/// Newest-first list of catches: SetString inserts at index 0 and GetStringer reverses after
	/// appending. GetStringers hands out this same list object.
	/// </summary>
	private List<Stringer> stringers;

	// profile/settings fields
	private string profileFirstName = string.Empty;
	private string profileLastName = string.Empty;
	private string profileCity = string.Empty;
    private string profileState = string.Empty;
    private string profileEmail = string.Empty;
    private string profileUsername = string.Empty;

	void Awake()
	{
		// Created in Awake so the list exists before any other component's Start can call
		// GetStringers or SetString.
		stringers = new List<Stringer>();
	}

	// Use this for initialization
	void Start ()
	{
		// Looked up by GameObject name, so each of these objects must exist in the scene with
		// exactly that name.
		imageManager = GameObject.Find("ImageManager").GetComponent<ImageManager>();
        notificationManager = GameObject.Find("NotificationManager").GetComponent<NotificationManager>();
        uiManager = GameObject.Find("UIManager").GetComponent<UIManager>();

		// An empty string marks "no saved token"; ClearToken writes it back.
		token = PlayerPrefs.GetString("Token", string.Empty);
        if (token != string.Empty) 
        {
			Login();
		}

        // Login's coroutine stops at its web request first, so this reset runs before GetUser
        // fills the fields.
        ResetProfile();
        FB.Init(this.OnInitComplete);
	}

    private void OnInitComplete()
    {
        Debug.Log("Facebook Init Complete");
    }

	void Login()
	{
		if (!attemptingLogin)
		{
			attemptingLogin = true;
			StartCoroutine("GetUser");
		}
	}

    public Sprite GetProfileSprite()
    {
        return profileImage.sprite;
    }

    public string GetProfileFirstName()
    {
        return profileFirstName;
    }

    public string GetProfileLastName()
    {
        return profileLastName;
    }

    public string GetProfileCity()
    {
        return profileCity;
    }

    public string GetProfileState()
    {
        return profileState;
    }

    public string GetProfileEmail()
    {
        return profileEmail;
    }

    public string GetProfileUsername()
    {
        return profileUsername;
    }

    public List<Stringer> GetStringers()
    {
        return stringers;
    }

    /// <summary>
    /// Overwrites the cached profile locally only; nothing is sent to the server here.
    /// </summary>
    public void SetProfile(string firstName, string lastName, string city, string state, 
        string email, string username, Sprite sprite)
    {
        profileFirstName = firstName;
        profileLastName = lastName;
        profileCity = city;
        profileState = state;
        profileEmail = email;
        profileUsername = username;
        profileImage.sprite = sprite;
    }

    public void ResetProfile()
    {
        profileFirstName    = string.Empty;
        profileLastName     = string.Empty;
        profileCity         = string.Empty;
        profileState        = string.Empty;
        profileEmail        = string.Empty;
        profileUsername     = string.Empty;
        // profileImage is passed by ref so CreateSprite can assign the field itself; the name
        // "blankProfile" with blankProfileTexture gives the placeholder picture.
        imageManager.CreateSprite(ref profileImage, "blankProfile", blankProfileTexture);
    }

    /// <summary>
    /// Adds or updates a catch by id. The loop does not stop at the first match, and an entry with
    /// id -1 matches any incoming id, so the last matching entry is overwritten. For example, with
    /// ids [7, -1, 3] and an incoming id 7, the -1 entry becomes id 7. When nothing matches, a new
    /// Stringer is filled and put at the front.
    /// </summary>
    public void SetString(Stringer entry)
    {
        Stringer added = null;
        foreach (var stringer in stringers)
        {
            if (stringer.id == entry.id || stringer.id == -1)
            {
                added = stringer;
            }
        }

        bool newStringer = false;
        if (added == null)
        {
            newStringer = true;
            added = new Stringer();
        }

        added.id            = entry.id;
        added.date          = entry.date;
        added.species       = entry.species;
        added.weight        = entry.weight;
        added.location      = entry.location;
        added.conditions   = entry.conditions;
        added.lureBait      = entry.lureBait;
        added.notes         = entry.notes;
        added.picture       = entry.picture;

        if (newStringer)
        {
            stringers.Insert(0, added);
        }
    }
        
	public bool IsLoggedIn()
	{
		return loggedIn;
	}

	/// <summary>
	/// Builds an HTTP Basic header from "user:pass", UTF-8 encoded and then Base64, so "a:b"
	/// becomes "Basic YTpi". It is saved before the request, so it stays stored whether or not the
	/// login succeeds.
	/// </summary>
	public void CreateToken(string username, string password)
	{
		byte[] encodedAuthToken = Encoding.UTF8.GetBytes(username + ":" + password);
		string authToken = System.Convert.ToBase64String(encodedAuthToken);
		token = "Basic " + authToken;
		PlayerPrefs.SetString("Token", token);

		silent = false;
		// If an earlier GetUser is still running, this call does nothing, and that request keeps
		// the token it already put in its headers.
		Login();
	}

	/// <summary>
	/// Logs out locally by clearing the saved token, the cached profile and the catches, then
	/// refreshing both views.
	/// </summary>
	public void ClearToken()
	{
		PlayerPrefs.SetString("Token", string.Empty);
		loggedIn = false;

        ResetProfile();
        profile.Refresh();
        stringers.Clear();
        stringerList.Refresh();
	}

	public string GetToken()
	{
		return token;
	}

	/// <summary>
	/// Alert callback: the button result is ignored and the UI always returns to the login screen.
	/// </summary>
	void FailedLogin(int result)
	{
        uiManager.ReturnToLogin();
	}

	/// <summary>
	/// Authenticates by fetching the user record; an empty body or a JSON error counts as failure.
	/// On success it resets the profile, stores the username and email, and waits for GetProfile,
	/// which itself waits for GetStringer, before opening the post-login screen.
	/// </summary>
	IEnumerator GetUser()
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token);

		WWW www = new WWW(loginURL, null, headers);

		yield return www;

        if (!string.IsNullOrEmpty(www.text))
		{
			JSONNode data = JSON.Parse(www.text);

			// unable to log in
			if (data["error"]["code"] != null) 
			{
				Debug.Log("Failed Logged");

				if (!silent) 
				{
                    notificationManager.Alert("Login Failed", (string)data["error"]["message"], "Ok", 
                        string.Empty, this.FailedLogin);
				}
			}
			else
			{
				Debug.Log("Logged in: " + (string)data["data"]["username"]);
				loggedIn = true;
                ResetProfile();
                profileUsername = (string)data["data"]["username"];
                profileEmail = (string)data["data"]["email"];

				// Yielding the nested coroutine keeps attemptingLogin set until the profile and
				// catches have loaded, so a second Login cannot start in between.
				yield return StartCoroutine("GetProfile");
				if (!silent) uiManager.OpenAfterLogin();
			}
        }
        else if (!silent)
        {
            notificationManager.Alert("Login Failed", "Incorrect username or password.", "Ok", string.Empty, this.FailedLogin);
        }
			
		attemptingLogin = false;
	}

	/// <summary>
	/// Fetches the profile, fills the names, picks the picture, refreshes both profile views, and
	/// then loads the catches.
	/// </summary>
	IEnumerator GetProfile()
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token);

		WWW www = new WWW(profileURL, null, headers);

		yield return www;

		// A failed request reads as a profile without data, so the catches are still loaded.
		JSONNode data = JSON.Parse(www.text) ?? JSON.Parse("{}");
		ProcessProfile(data);

        string imageName = (string)data["data"]["image_name"];
        // A missing, empty or literal "null" image_name keeps the placeholder; otherwise the name
        // is appended to the users image base.
        imageManager.CreateSprite(ref profileImage, string.IsNullOrEmpty(imageName) || imageName == "null" ? "blankProfile" : imageURL + imageName, blankProfileTexture);
        profile.Refresh();
        profileEditor.Refresh();
        
		yield return StartCoroutine("GetStringer");
    }

	/// <summary>
	/// Public so other code can apply a profile response; it reads only the four name and location
	/// fields and refreshes the profile view.
	/// </summary>
	public void ProcessProfile(JSONNode data)
	{
		profileFirstName	= (string)data["data"]["first_name"];
		profileLastName 	= (string)data["data"]["last_name"];
		profileCity 		= (string)data["data"]["city"];
		profileState 		= (string)data["data"]["state"];

		profile.Refresh();
	}

	/// <summary>
	/// Turns each element of data into a Stringer with its picture, appends them, and then reverses
	/// the whole list. From an empty list, server order [A, B, C] becomes [C, B, A].
	/// </summary>
	IEnumerator GetStringer()
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Authorization", token);

		WWW www = new WWW(catchesURL, null, headers);

		yield return www;

		// An unparsable body becomes an empty object whose data count is zero, so nothing is
		// added, but the list is still reversed and refreshed.
		JSONNode data = JSON.Parse(www.text) ?? JSON.Parse("{}");

		for (int i = 0; i < data["data"].Count; i++)
		{
			Stringer entry = new Stringer();
			entry.id 			= data["data"][i]["id"].AsInt;
			// The date is read from the "description" field and the species from "type".
			entry.date 			= (string)data["data"][i]["description"];
			entry.species 		= (string)data["data"][i]["type"];
			entry.weight 		= (string)data["data"][i]["weight"];
			// Joins city and state with ", ", so city "A" and state "B" give "A, B".
			entry.location 		= (string)data["data"][i]["city"] + ", " + (string)data["data"][i]["state"];
			entry.conditions 	= (string)data["data"][i]["conditions"];
			entry.lureBait 		= (string)data["data"][i]["lure_bait"];
			entry.notes 		= (string)data["data"][i]["notes"];

			entry.fileName 		= (string)data["data"][i]["image_name"];

            string pictureName = (string)data["data"][i]["image_name"];
			// The same empty or "null" checks as for the profile picture; fileName is kept in step
			// with the name used.
			if (pictureName == null || pictureName == string.Empty || pictureName == "null") 
			{
				entry.fileName = "defaultStringerPicture";
                pictureName = "defaultStringerPicture";
			}
			else
			{
				pictureName = catchImageURL + pictureName;
			}

			// entry.picture is passed by ref so CreateSprite can set the field on this new entry.
			imageManager.CreateSprite(ref entry.picture, pictureName, blankStringerTexture);

			stringers.Add(entry);
		}

		stringers.Reverse();
        stringerList.Refresh();
    }

	/// <summary>
	/// Passes the token and URL to a static PostDelete method of an Android Java class through
	/// AndroidJavaClass, so it only works on Android; the using block disposes the Java class
	/// reference.
	/// </summary>
	public void PostDelete(string url)
	{
		using(AndroidJavaClass jc = new AndroidJavaClass("com.daldatia.androidplugin.Plugin"))
		{
			object[] parameters = new object[2];
			parameters[0] = token;
			parameters[1] = url;
			jc.CallStatic("PostDelete", parameters);
		}
	}

    /// <summary>
    /// Reports through the callback: false with a message when the SDK is not initialized or not
    /// logged in, and true with an empty message otherwise.
    /// </summary>
    public void PrepareFacebook(Action<bool, string> callback)
	{
		if(FB.IsInitialized)
		{
			if(!FB.IsLoggedIn)
				FB.LogInWithReadPermissions(null, null);

			if(FB.IsLoggedIn)
			{
                callback.Invoke(true, string.Empty);
			}
			else
			{
                callback.Invoke(false, "Facebook failed to log in.");
			}
		}
		else
		{
            callback.Invoke(false, "Facebook failed to activate.");
		}
    }
}
