/*
 * Fills the form from one Stringer, then writes the form back into that same object and sends it
 * to the catch log. OnEnable loads a blank Stringer unless Edit has already loaded one for this
 * opening, and OnDisable clears that flag. Save hands the entry to ConnectionManager, refreshes
 * its list, posts a form with the token to the new-catch or per-id address, and switches views;
 * the reply sets a new catch's id. Delete removes the entry locally and asks the server to delete
 * it only when it has an id.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;

// Adds a catch or edits one, and sends it to the catch log
public class StringerEditor : MonoBehaviour
{
	const string catchesURL = "https://catchlog.example/catches";

	public InputField dateField;
	public InputField speciesField;
	public InputField weightField;
	public InputField locationField;
	public InputField conditionsField;
	public InputField lureBaitField;
	public InputField notesField;
	public Image picture;
	public Texture2D defaultPicture;

	ConnectionManager connectionManager;
	NotificationManager notificationManager;
	UIManager uiManager;
	Stringer editing;
	bool loaded; // Edit() loaded a catch for this opening

	void Start()
	{
		connectionManager = GameObject.Find("ConnectionManager").GetComponent<ConnectionManager>();
		notificationManager = GameObject.Find("NotificationManager").GetComponent<NotificationManager>();
		uiManager = GameObject.Find("UIManager").GetComponent<UIManager>();
	}

	// A plain open starts a new catch
	void OnEnable()
	{
		if (!loaded)
		{
			Load(new Stringer());
		}
	}

	void OnDisable()
	{
		loaded = false;
	}

	public void Edit(Stringer entry)
	{
		Load(entry);
		loaded = true;
	}

	void Load(Stringer entry)
	{
		editing = entry;
		dateField.text = entry.date;
		speciesField.text = entry.species;
		weightField.text = entry.weight;
		locationField.text = entry.location;
		conditionsField.text = entry.conditions;
		lureBaitField.text = entry.lureBait;
		notesField.text = entry.notes;
		// An entry with no Image shows a fresh sprite over the default texture, and Save later
		// copies whatever sprite is shown into the entry.
		picture.sprite = entry.picture != null ? entry.picture.sprite : MakeSprite(defaultPicture, "defaultStringerPicture");
	}

	// Takes a photo at once
	public void AutoLaunchCamera()
	{
		WebCamTexture camera = new WebCamTexture();
		camera.Play();
		Texture2D photo = new Texture2D(camera.width, camera.height);
		photo.SetPixels(camera.GetPixels());
		photo.Apply();
		camera.Stop();
		picture.sprite = MakeSprite(photo, "photo");
	}

	public void PickDate()
	{
		notificationManager.DatePicker(result => dateField.text = result);
	}

	public void Save()
	{
		// The loaded object itself is changed, so an edited catch is updated by reference in the
		// lists that hold it before the server answers.
		Stringer entry = editing;
		entry.date = dateField.text;
		entry.species = speciesField.text;
		entry.weight = weightField.text;
		entry.location = locationField.text;
		entry.conditions = conditionsField.text;
		entry.lureBait = lureBaitField.text;
		entry.notes = notesField.text;
		if (entry.picture == null)
		{
			// StringerList reads entry.picture.sprite for every row, so a new catch needs an Image
			// to hold its sprite.
			entry.picture = new GameObject("StringerPicture").AddComponent<Image>();
		}
		entry.picture.sprite = picture.sprite;

		connectionManager.SetString(entry);
		connectionManager.stringerList.Refresh();

		// The location reads "city, state"
		int comma = entry.location.IndexOf(", ");
		WWWForm form = new WWWForm();
		form.AddField("description", entry.date);
		form.AddField("type", entry.species);
		form.AddField("weight", entry.weight);
		form.AddField("city", comma < 0 ? entry.location : entry.location.Substring(0, comma));
		form.AddField("state", comma < 0 ? string.Empty : entry.location.Substring(comma + 2));
		form.AddField("conditions", entry.conditions);
		form.AddField("lure_bait", entry.lureBait);
		form.AddField("notes", entry.notes);

		Dictionary<string, string> headers = form.headers;
		headers["Authorization"] = connectionManager.GetToken();
		// A new catch (id -1) goes to the collection address; id 12 goes to catchesURL + "/12".
		string url = entry.id == -1 ? catchesURL : catchesURL + "/" + entry.id;

		// Run by the ConnectionManager: this view is hidden right away
		connectionManager.StartCoroutine(Post(entry, new WWW(url, form.data, headers)));
		uiManager.OpenMyStringer();
	}

	public void Delete()
	{
		// A catch that was never given an id by the server is only removed from the local list.
		if (editing.id != -1)
		{
			connectionManager.PostDelete(catchesURL + "/" + editing.id);
		}

		connectionManager.GetStringers().Remove(editing);
		connectionManager.stringerList.Refresh();
		uiManager.OpenMyStringer();
	}

	// The reply gives a new catch its id
	IEnumerator Post(Stringer entry, WWW www)
	{
		yield return www;

		if (string.IsNullOrEmpty(www.error))
		{
			// On an error the catch keeps its id, so an unsaved one stays -1 locally.
			entry.id = JSON.Parse(www.text)["data"]["id"].AsInt;
			connectionManager.SetString(entry);
			connectionManager.stringerList.Refresh();
		}
	}

	Sprite MakeSprite(Texture2D texture, string name)
	{
		Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
		sprite.name = name;
		return sprite;
	}
}
