// Stand-ins for the phone: the app's native Android plug-in (behind AndroidJavaClass), vibration,
// sound, GPS (the GPS setting, "lat,lon"), the camera, and textures and sprites. Each prints one line
// saying what a person would see or hear; answers come back as messages typed into the host.
using System;
using System.Globalization;
using System.Net.Http;

namespace UnityEngine
{
	public class AndroidJavaClass : IDisposable
	{
		/// <summary>
		/// The class name is ignored: CallStatic prints a line for each known method name, and for
		/// PostDelete sends a real HTTP DELETE, instead of calling into Java as Unity does.
		/// </summary>
		public AndroidJavaClass(string className) { }
		public void Dispose() { }

		public void CallStatic(string methodName, params object[] args)
		{
			string Arg(int i) => Convert.ToString(args[i], CultureInfo.InvariantCulture);
			switch (methodName)
			{
				case "AlertMessage":
					EngineHost.Say("alert: " + Arg(0) + ": " + Arg(1) + " [" + Arg(2) + "]" + (Arg(3) == "" ? "" : " [" + Arg(3) + "]"));
					break;
				case "DatePicker":
					EngineHost.Say("date picker opens");
					break;
				case "FlashLight":
					EngineHost.Say("flash light on for " + Arg(0) + " s");
					break;
				case "SetAlertMessage":
					EngineHost.Say(string.Format(CultureInfo.InvariantCulture, "background alerts for {0}: fish on {1:0.00}, bite {2:0.00}, sounds {3} {4}, sensitivity {5:0.00}, {6}",
						args[0], args[1], args[2], args[3], args[4], args[5], (bool)args[6] ? "active" : "paused"));
					break;
				case "SetGoPro":
					EngineHost.Say("background camera: password " + Arg(0) + ", record " + Arg(1) + " s, configured " + Arg(2));
					break;
				case "MovedToForeground":
					EngineHost.Say("app in the foreground");
					break;
				case "PostDelete":
					using (HttpClient client = new HttpClient())
					using (HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Delete, WWW.Redirect(Arg(1))))
					{
						message.Headers.TryAddWithoutValidation("Authorization", Arg(0));
						try { EngineHost.Say("delete " + Arg(1) + ": " + (int)client.Send(message).StatusCode); }
						catch (Exception e) { EngineHost.Say("delete " + Arg(1) + ": " + e.Message); }
					}
					break;
				default:
					EngineHost.Say("plug-in " + methodName);
					break;
			}
		}
	}

	public static class Handheld
	{
		public static void Vibrate() => EngineHost.Say("phone vibrates");
	}

	public class AudioClip : Object
	{
		public AudioClip(string name) { this.name = name; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		/// <summary>
		/// isPlaying stays true until Stop, since no clip really plays; in Unity it turns false
		/// when the clip ends.
		/// </summary>
		public bool isPlaying { get; private set; }

		public void Play()
		{
			isPlaying = true;
			EngineHost.Say("sound plays " + clip?.name);
		}

		public void Stop()
		{
			if (isPlaying) EngineHost.Say("sound stops");
			isPlaying = false;
		}
	}

	public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

	public struct LocationInfo
	{
		public float latitude, longitude;
	}

	public class LocationService
	{
		public LocationServiceStatus status { get; private set; }
		public LocationInfo lastData { get; private set; }

		/// <summary>Reports the position in GPS ("lat,lon"); unset, the GPS is off and starting fails.</summary>
		public void Start()
		{
			string[] gps = (Environment.GetEnvironmentVariable("GPS") ?? "").Split(',');
			// Start settles at once on Running or Failed here, without Unity's Initializing phase.
			status = LocationServiceStatus.Failed;
			if (gps.Length == 2 && float.TryParse(gps[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float lat)
				&& float.TryParse(gps[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float lon))
			{
				lastData = new LocationInfo { latitude = lat, longitude = lon };
				status = LocationServiceStatus.Running;
			}
		}

		public void Stop() => status = LocationServiceStatus.Stopped;
	}

	public static class Input
	{
		public static Vector3 mousePosition => new Vector3(0, 0, 0);
		public static LocationService location { get; } = new LocationService();
	}

	public enum TextureFormat { ARGB32, RGBA32, RGB24 }

	public class Texture2D : Object
	{
		Color[] pixels;
		public int width { get; private set; }
		public int height { get; private set; }

		public Texture2D(int width, int height, TextureFormat format = TextureFormat.ARGB32, bool mipChain = true)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		/// <summary>
		/// An array of the wrong size is copied as far as it fits, where Unity throws.
		/// </summary>
		public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
		public Color[] GetPixels() => (Color[])pixels.Clone();
		public void Apply() { }

		/// <summary>Takes a PNG's size from its header; the picture itself is not decoded.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
			width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
			height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			pixels = new Color[width * height];
			return true;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture.name };
	}

	public class WebCamTexture : Texture2D
	{
		public bool isPlaying { get; private set; }
		public WebCamTexture() : base(64, 48) { }

		public void Play()
		{
			isPlaying = true;
			SetPixels(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat(Color.gray, width * height)));
			EngineHost.Say("camera takes a photo");
		}

		public void Stop() => isPlaying = false;
	}
}
