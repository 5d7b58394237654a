// Stand-in for Unity's WWW, WWWForm and PlayerPrefs. WWW makes a real HTTP request in the
// background; every http/https URL goes to WWW_SERVER (default http://127.0.0.1:5080) with its path
// and query kept, so no request leaves this machine. PlayerPrefs live in a file under APP_DATA.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
		readonly Task<(byte[], string)> request;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			int local = url.IndexOf("!/");
			if (url.StartsWith("jar:file://") || url.StartsWith("file://"))
			{
				// A jar: URL is read as a plain file at the archive path, then a slash, then the
				// entry name, unlike Unity, which reads the entry from inside the archive.
				string path = url.StartsWith("jar:") && local > 0 ? url.Substring(11, local - 11) + "/" + url.Substring(local + 2) : url.Substring(7);
				request = Task.FromResult(File.Exists(path) ? (File.ReadAllBytes(path), (string)null) : (new byte[0], "file not found: " + path));
				return;
			}
			HttpRequestMessage message = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, Redirect(url));
			if (postData != null) message.Content = new ByteArrayContent(postData);
			foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>())
			{
				if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value) && message.Content != null)
				{
					message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
				}
			}
			request = Send(message);
		}

		/// <summary>The URL's own host is replaced by WWW_SERVER; the path and query stay.</summary>
		public static string Redirect(string url)
		{
			string server = Environment.GetEnvironmentVariable("WWW_SERVER");
			server = string.IsNullOrEmpty(server) ? "http://127.0.0.1:5080" : server.TrimEnd('/');
			int start = url.IndexOf("://");
			int slash = start < 0 ? -1 : url.IndexOf('/', start + 3);
			return server + (slash < 0 ? "/" : url.Substring(slash));
		}

		static async Task<(byte[], string)> Send(HttpRequestMessage message)
		{
			try
			{
				using HttpResponseMessage response = await client.SendAsync(message);
				byte[] body = await response.Content.ReadAsByteArrayAsync();
				return (body, response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase);
			}
			catch (Exception e)
			{
				return (new byte[0], e.Message);
			}
		}

		public bool isDone => request.IsCompleted;
		public byte[] bytes => isDone ? request.Result.Item1 : new byte[0];
		public string text => Encoding.UTF8.GetString(bytes);
		public string error => isDone ? request.Result.Item2 : null;

		public Texture2D texture
		{
			get
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.LoadImage(bytes);
				return tex;
			}
		}
	}

	public class WWWForm
	{
		readonly List<string> fields = new List<string>();
		public void AddField(string fieldName, string value) => fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? ""));
		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
		public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
		public Dictionary<string, string> headers => new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } };
	}

	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store store;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Store Prefs
		{
			get
			{
				if (store == null)
				{
					store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : new Store();
				}
				return store;
			}
		}

		/// <summary>Forget what is in memory; the next read loads the file again (a new start).</summary>
		public static void Reload() => store = null;

		static T Get<T>(Dictionary<string, T> d, string key, T defaultValue) => d.TryGetValue(key, out T v) ? v : defaultValue;
		public static int GetInt(string key, int defaultValue = 0) => Get(Prefs.ints, key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0f) => Get(Prefs.floats, key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(Prefs.strings, key, defaultValue);
		/// <summary>
		/// Each type has its own dictionary, so one key can hold an int, a float and a string at
		/// once, where Unity keeps one value per key.
		/// </summary>
		public static void SetInt(string key, int value) => Prefs.ints[key] = value;
		public static void SetFloat(string key, float value) => Prefs.floats[key] = value;
		public static void SetString(string key, string value) => Prefs.strings[key] = value;
		public static bool HasKey(string key) => Prefs.ints.ContainsKey(key) || Prefs.floats.ContainsKey(key) || Prefs.strings.ContainsKey(key);

		public static void DeleteKey(string key)
		{
			Prefs.ints.Remove(key);
			Prefs.floats.Remove(key);
			Prefs.strings.Remove(key);
		}

		/// <summary>
		/// Only this call writes the file, unlike Unity, which also saves on a normal quit.
		/// </summary>
		public static void Save() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
	}
}
