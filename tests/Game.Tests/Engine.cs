using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh engine for each test: no objects, no scenes, and a data folder of its own.
public abstract class EngineTest : IDisposable
{
	protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		Host.Reset();
		Host.echoLog = false;
		Host.dataPath = dataFolder;
	}

	public virtual void Dispose()
	{
		Host.Reset();
		try { Directory.Delete(dataFolder, true); } catch (IOException) { }
	}
}
