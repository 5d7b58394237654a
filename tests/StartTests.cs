using UnityEngine;
using Xunit;

public class StartTests : AppTest
{
	[Fact]
	public void StartShowsPlaceholderAndUnpacksSounds()
	{
		Assert.True(Shown("DeviceParent/invalid"));
		Assert.False(Shown("DeviceCanvas/Weather"));
		Wait(1.5);
		Assert.NotEmpty(File.ReadAllBytes(Path.Combine(appData, "WoopWoop_PREVIEW.mp3")));
	}
}
