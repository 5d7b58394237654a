// Stand-in for the Facebook sign-in SDK: sign-in services are not rebuilt here, so it initialises
// and never signs in.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn => false;

		internal static void Reset() => IsInitialized = false;

		public static void Init(Action onInitComplete)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, Action<object> callback)
		{
			UnityEngine.EngineHost.Say("Facebook sign-in is not available");
		}
	}
}
