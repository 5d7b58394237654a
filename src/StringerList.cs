using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

// The list of catches, one row each
public class StringerList : MonoBehaviour
{
	public GameObject stringerPrefab;
	public GameObject content;
	public StringerEditor stringerEditor;

	// Made here, not in Awake: Refresh may run before the view was ever shown
	List<GameObject> rows = new List<GameObject>();
	List<Stringer> entries = new List<Stringer>();

	void Update()
	{
		// Pictures may still be downloading when the rows are made
		for (int i = 0; i < rows.Count; i++)
		{
			rows[i].GetComponentInChildren<Image>().sprite = entries[i].picture.sprite;
		}
	}

	public void Refresh()
	{
		foreach (GameObject row in rows)
		{
			Destroy(row);
		}

		rows.Clear();
		entries = new List<Stringer>(GameObject.Find("ConnectionManager").GetComponent<ConnectionManager>().GetStringers());

		foreach (Stringer entry in entries)
		{
			GameObject row = Instantiate(stringerPrefab);
			row.GetComponentInChildren<Text>().text = entry.date + "\n" + entry.species + " " + entry.weight + "\n" + entry.location;
			row.GetComponentInChildren<Image>().sprite = entry.picture.sprite;
			row.transform.SetParent(content.transform, false);
			rows.Add(row);
		}
	}

	public void Edit(int index)
	{
		GameObject.Find("UIManager").GetComponent<UIManager>().OpenEditStringer();
		stringerEditor.Edit(entries[index]);
	}
}
