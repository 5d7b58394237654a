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

	[Fact]
	public void SoundThatFailedToUnpackIsUnpackedAtNextStart()
	{
		// Let the first unpack finish before deleting its file.
		Wait(1.5);
		string first = Path.Combine(appData, "AlarmAlert_FISHBITE.mp3"), asset = Path.Combine(AppContext.BaseDirectory, "assets", "AlarmAlert_FISHBITE.mp3");
		File.Delete(first);
		// Hiding the bundled asset makes the next unpack fail; the finally puts it back for the
		// later start.
		File.Move(asset, asset + ".away");
		try
		{
			Do("focus false");
			Start();
			Wait(1.5);
			Assert.False(File.Exists(first));
		}
		finally { File.Move(asset + ".away", asset); }
		Do("focus false");
		Start();
		Wait(1.5);
		Assert.NotEmpty(File.ReadAllBytes(first));
	}
}
