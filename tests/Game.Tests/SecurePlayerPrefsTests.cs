/*
 * Checks that a value stored with a password reads back only with that password and is absent as
 * plain text from the prefs file.
 */
using UnityEngine;
using Xunit;

public class SecurePlayerPrefsTests : EngineTest
{
	[Fact]
	public void StoredValueReadsBackOnlyWithItsPassword()
	{
		SecurePlayerPrefs.SetString("password", "secret1", "key-1");

		Assert.Equal("secret1", SecurePlayerPrefs.GetString("password", "key-1"));
		Assert.NotEqual("secret1", SecurePlayerPrefs.GetString("password", "other"));
		Assert.DoesNotContain("secret1", System.IO.File.ReadAllText(System.IO.Path.Combine(dataFolder, "PlayerPrefs.txt")));
	}
}
