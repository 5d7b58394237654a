// The host's commands (one a line, each followed by one frame): taps and native messages, what the
// person sets, the sensor's side, focus, waiting, and `screen` and `graph` as the renderer's stand-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
	/// <summary>Runs one command and one frame; returns what it shows (empty for most).</summary>
	public static string Do(string line)
	{
		// Repeated spaces collapse, so "set  Zip 1" gives three words; a blank line returns ""
		// without running a frame.
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string output = "";
		if (words.Length == 0) return output;
		try
		{
			// Any exception, including IndexOutOfRange from a missing word, becomes the printed
			// output, and the frame below still runs.
			output = Command(words);
		}
		catch (Exception e)
		{
			output = e.Message;
		}
		EngineHost.Frame();
		return output;
	}

	/// <summary>
	/// Joins the words from index from onward with single spaces: for "set Notes a b", Rest(words,
	/// 2) is "a b".
	/// </summary>
	static string Rest(string[] words, int from) => string.Join(" ", words.Skip(from));

	static string Command(string[] words)
	{
		switch (words[0])
		{
			case "set":
				return Set(Find(words[1]), Rest(words, 2));
			case "point":
				EventSystem.current.Point(Find(words[1]));
				return "";
			case "ble" when words[1] == "appear":
				BluetoothLEHardwareInterface.Appear(words[2]);
				return "";
			case "ble" when words[1] == "send":
				// Spaces are dropped before hex decoding, so "01 0A FF" and "010AFF" both give the
				// three bytes 0x01, 0x0A, 0xFF.
				BluetoothLEHardwareInterface.Send(words[2], System.Convert.FromHexString(Rest(words, 3).Replace(" ", "")));
				return "";
			case "ble" when words[1] == "drop":
				BluetoothLEHardwareInterface.Drop(words[2]);
				return "";
			case "focus":
				EngineHost.Focus(bool.Parse(words[1]));
				return "";
			case "wait":
				// Thirty frames a second, each after a 33 ms sleep: "wait 0.5" runs 15 frames, and
				// Do adds one more after.
				for (int i = (int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) * 30); i > 0; i--)
				{
					Thread.Sleep(33);
					EngineHost.Frame();
				}
				return "";
			case "screen":
				return Screen();
			case "graph":
				return Graph(Find(words[1]).GetComponent<Device>());
			default:
				return Tap(Find(words[0]), words[1], words.Skip(2).ToArray());
		}
	}

	/// <summary>The active objects in hierarchy order.</summary>
	static IEnumerable<GameObject> Shown(GameObject o)
	{
		// An inactive object yields nothing, so its whole subtree is skipped even where children
		// are active themselves.
		if (!o.activeInHierarchy) yield break;
		yield return o;
		for (int i = 0; i < o.transform.childCount; i++)
		{
			foreach (GameObject child in Shown(o.transform.GetChild(i).gameObject)) yield return child;
		}
	}

	/// <summary>
	/// Roots are copied into a list first, then each root's active subtree is walked depth-first,
	/// giving hierarchy order.
	/// </summary>
	static IEnumerable<GameObject> Scene() => EngineHost.Objects.Where(o => o.transform.parent == null).ToList().SelectMany(Shown);

	/// <summary>'/'-separated names matched against the end of an active object's path; NAME#N is the
	/// N-th, and what follows it is looked for inside it.</summary>
	public static GameObject Find(string path)
	{
		IEnumerable<GameObject> scope = Scene();
		GameObject found = null;
		// Splits only at a '/' after "#digits": "Device#1/Graph" is two steps, while
		// "Settings/FishOnAlarm" stays one suffix match.
		foreach (string step in Regex.Split(path, "(?<=#[0-9]+)/"))
		{
			string[] parts = step.Split('#');
			int index = parts.Length > 1 ? int.Parse(parts[1]) : 0;
			// Comparing "/"+path with "/"+name matches whole names only, so "Graph" matches
			// "Device/Graph" but not "Device/BigGraph"; the index skips earlier matches, so
			// "Device#1" is the second.
			found = scope.Where(o => ("/" + o.path).EndsWith("/" + parts[0])).Skip(index).FirstOrDefault();
			// Later steps search only inside the found object's active subtree, itself included; a
			// step with no match throws.
			scope = found != null ? Shown(found) : throw new ArgumentException("nothing shown at " + path);
		}
		return found;
	}

	static object Convert(string text, Type type)
	{
		if (type == typeof(string)) return text;
		if (type.IsEnum) return Enum.Parse(type, text);
		return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	static string Tap(GameObject target, string method, string[] args)
	{
		foreach (Component c in target.GetComponents())
		{
			foreach (MethodInfo m in c.GetType().GetMethods().Where(x => x.Name == method))
			{
				ParameterInfo[] ps = m.GetParameters();
				string[] given = args;
				// Surplus words fold into a trailing string parameter: for (int count, string
				// text) and words "3 a b", given becomes "3" and "a b".
				if (given.Length > ps.Length && ps.Length > 0 && ps[^1].ParameterType == typeof(string))
				{
					given = args.Take(ps.Length - 1).Append(string.Join(" ", args.Skip(ps.Length - 1))).ToArray();
				}
				// An overload is skipped when words are left over or an unfilled parameter has no
				// default.
				if (given.Length > ps.Length || ps.Skip(given.Length).Any(p => !p.IsOptional)) continue;
				object[] values;
				try
				{
					values = ps.Select((p, i) => i < given.Length ? Convert(given[i], p.ParameterType) : p.DefaultValue).ToArray();
				}
				catch (Exception)
				{
					// A word that fails to convert moves on to the next overload, then the next
					// component, before the final throw.
					continue;
				}
				object result = m.Invoke(c, values);
				return result == null ? "" : System.Convert.ToString(result, CultureInfo.InvariantCulture);
			}
		}
		throw new ArgumentException("nothing at " + target.path + " answers " + method);
	}

	static string Set(GameObject target, string value)
	{
		Slider slider = target.GetComponentInChildren<Slider>();
		InputField field = target.GetComponentInChildren<InputField>();
		Dropdown dropdown = target.GetComponentInChildren<Dropdown>();
		if (slider != null)
		{
			slider.value = float.Parse(value, CultureInfo.InvariantCulture);
		}
		else if (field != null)
		{
			field.text = value;
			// Setting text does not raise onEndEdit, so it is invoked here to run the listeners
			// wired to it.
			field.onEndEdit.Invoke(value);
		}
		else if (dropdown != null)
		{
			// Option text is tried first, then a number: on an AlarmLength row "10" picks index 2,
			// while "1" matches text at index 0.
			int index = dropdown.options.FindIndex(o => o.text == value);
			dropdown.value = index >= 0 ? index : int.Parse(value);
		}
		else
		{
			throw new ArgumentException("nothing to set at " + target.path);
		}
		return "";
	}

	static string Screen()
	{
		StringBuilder screen = new StringBuilder();
		foreach (GameObject o in Scene().Where(o => o.path.StartsWith("DeviceCanvas") || o.path.StartsWith("MenuCanvas")))
		{
			foreach (Component c in o.GetComponents())
			{
				// Texts show only when non-empty and not transparent; images only with a sprite, a
				// tint or an offset, so plain white unplaced ones are left out.
				string shown = c switch
				{
					Text t when t.text != "" && t.color.a > 0 => t.text.Replace("\n", " | "),
					InputField f => "[" + f.text + "]",
					Slider s => "slider " + s.value.ToString("0.00", CultureInfo.InvariantCulture),
					Dropdown d => "dropdown " + d.value,
					ScrollRect r => "scroll " + r.horizontalNormalizedPosition.ToString("0.00", CultureInfo.InvariantCulture),
					Image i when i.sprite != null || i.color != Color.white || ((RectTransform)o.transform).anchoredPosition != Vector2.zero => "image " + i.sprite?.name + " " + i.color
						+ (((RectTransform)o.transform).anchoredPosition == Vector2.zero ? "" : " at " + ((RectTransform)o.transform).anchoredPosition),
					_ => null
				};
				if (shown != null) screen.AppendLine(o.path + ": " + shown);
			}
		}
		return screen.ToString().TrimEnd();
	}

	/// <summary>The waveform, newest at the top: '*' where the trace runs.</summary>
	static string Graph(Device device)
	{
		Texture2D texture = device.graphImage.sprite.texture;
		Color[] pixels = texture.GetPixels();
		StringBuilder graph = new StringBuilder();
		// Each character covers a 4-by-16-pixel cell and shows '*' if any pixel in it is exactly
		// green; rows run from the top, as GetPixels starts at the bottom row, so a 256x64 texture
		// gives 4 lines of 64.
		for (int row = texture.height / 16 - 1; row >= 0; row--)
		{
			for (int col = 0; col < texture.width / 4; col++)
			{
				bool trace = false;
				for (int y = row * 16; y < row * 16 + 16; y++)
				{
					for (int x = col * 4; x < col * 4 + 4; x++) trace |= pixels[y * texture.width + x] == Color.green;
				}
				graph.Append(trace ? '*' : '.');
			}
			graph.AppendLine();
		}
		return graph.ToString().TrimEnd();
	}
}
