using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// A fresh engine for each test: no objects, no scenes, and a data folder of its own.
public abstract class EngineTest : IDisposable
{
	protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	protected EngineTest()
	{
		ResetGameStatics();
		Host.Reset();
		Host.echoLog = false;
		Host.dataPath = dataFolder;
		Host.resetting += CheckLog;
	}

	// The game's log holds no error and no exception, but for the lines a test makes on purpose and asserts.
	readonly List<string> expected = new List<string>();

	protected void AssertLoggedError(string text)
	{
		var lines = Host.log.Where(l => l.StartsWith("Error: ") && l.Contains(text)).ToList();
		Assert.True(lines.Count > 0, "no error logged with: " + text);
		expected.AddRange(lines);
	}

	void CheckLog()
	{
		var faults = Host.log.Where(l => (l.StartsWith("Error: ") || l.StartsWith("Exception: ")) && !expected.Contains(l)).ToList();
		expected.Clear();
		Assert.True(faults.Count == 0, string.Join("\n", faults.Distinct().Take(3)));
	}

	// The game's own statics (singletons, static lists, events) go back to what they held before the first test,
	// as each run of the game starts them; collections come back as fresh copies of their first contents.
	static List<KeyValuePair<FieldInfo, object>> initial;
	static void ResetGameStatics()
	{
		if (initial == null)
		{
			var src = Path.Combine(Path.GetDirectoryName(SourcePath()), "..", "..", "src");
			var names = new HashSet<string>(Directory.GetFiles(src, "*.cs").Select(Path.GetFileNameWithoutExtension));
			initial = typeof(GameState).Assembly.GetTypes()
				.Where(t => t.Namespace == null && names.Contains(Root(t).Name) && !t.ContainsGenericParameters)
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(f => !f.IsLiteral)
				.Select(f => new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null), null))).ToList();
			return;
		}
		foreach (var pair in initial)
		{
			if (pair.Key.IsInitOnly) Copy(pair.Value, pair.Key.GetValue(null));
			else pair.Key.SetValue(null, Copy(pair.Value, null));
		}
	}

	// A copy of a collection (into the given one, when it is kept), or the value itself.
	static object Copy(object value, object into)
	{
		if (value == null || value is string || value.GetType().IsValueType || value is UnityEngine.Object || value is Delegate) return value;
		if (value is Array) return into ?? ((Array)value).Clone();
		var type = value.GetType();
		var add = type.GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == (value is System.Collections.IDictionary ? 2 : 1));
		if (!(value is System.Collections.IEnumerable) || add == null || type.GetConstructor(Type.EmptyTypes) == null) return into ?? value;
		var copy = into ?? Activator.CreateInstance(type);
		type.GetMethod("Clear", Type.EmptyTypes)?.Invoke(copy, null);
		if (value is System.Collections.IDictionary)
			foreach (System.Collections.DictionaryEntry e in (System.Collections.IDictionary)value) add.Invoke(copy, new[] { e.Key, e.Value });
		else
			foreach (var item in ((System.Collections.IEnumerable)value).Cast<object>().ToArray()) add.Invoke(copy, new[] { item });
		return copy;
	}

	static string SourcePath([System.Runtime.CompilerServices.CallerFilePath] string path = "") { return path; }
	static Type Root(Type t) { while (t.DeclaringType != null) t = t.DeclaringType; return t; }

	public virtual void Dispose()
	{
		// GAME_TEST_LOG=file keeps each test's game log, to read when a test fails.
		var keep = Environment.GetEnvironmentVariable("GAME_TEST_LOG");
		if (keep != null) File.AppendAllLines(keep, new[] { "==== " + GetType().Name }.Concat(Host.log));
		Host.resetting -= CheckLog;
		try { CheckLog(); }
		finally
		{
			Host.Reset();
			try { Directory.Delete(dataFolder, true); } catch (IOException) { }
		}
	}
}
