using UnityEngine;
using Xunit;

public class StartTests : AppTest
{
	[Fact]
	public void StartShowsPlaceholderAndUnpacksSounds()
	{
		Assert.True(Shown("DeviceParent/invalid"));
		Assert.False(Shown("MenuCanvas/Weather"));
		Wait(1.5);
		Assert.True(File.Exists(Path.Combine(appData, "WoopWoop_PREVIEW.mp3")));
	}
}
