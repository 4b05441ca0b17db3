/*
 * On PC the platform key and type 2 are fixed, the archive path is the persistent data path, an
 * IPv6 host passes unchanged, and the keychain returns the fallback.
 */
using ALVELIA;
using UnityEngine;
using Xunit;

public class PlatformTests : HostTest
{
	[Fact]
	public void PcPlatformKeepsNothingInTheKeychain()
	{
		Assert.Equal("PC", Platform.GetPlatformKey());
		Assert.Equal(2, Platform.GetPlatformType());
		Assert.Equal(Application.persistentDataPath, Platform.GetArchivePath());
		Assert.Equal("::1", Platform.GetIPv6("::1", "80"));
		Assert.Equal("none", Platform.KeychainGet("token", "none"));
	}
}
