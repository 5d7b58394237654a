// The start: builds the scene, then runs frames at 30 a second and reads commands from standard
// input until it ends (see README).
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

Scene.Load();
// Unity runs every Start and a first frame before a person can touch anything
EngineHost.Frame();
Console.WriteLine("app started; type commands, one a line");
BlockingCollection<string> lines = new BlockingCollection<string>();
new Thread(() =>
{
	string line;
	while ((line = Console.ReadLine()) != null) lines.Add(line);
	lines.CompleteAdding();
}) { IsBackground = true }.Start();

while (!lines.IsCompleted)
{
	if (lines.TryTake(out string line, 33))
	{
		string output = Host.Do(line);
		if (output != "") Console.WriteLine(output);
	}
	else
	{
		EngineHost.Frame();
	}
}
PlayerPrefs.Save();
