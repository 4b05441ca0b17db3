/*
 * Checks that GameQueryServices answers YooAsset's built-in file query from
 * BuildinFileManifest.json in Resources. It matches on package and file name, and on the CRC only
 * while CompareFileCRC is set. The constructor resets StreamingAssetsHelper's private static init
 * flag and package table by reflection, so each test reads its own manifest.
 */
using System.Collections;
using System.Reflection;
using Xunit;

public class BuiltinFileQueryTests : HostTest
{
	public BuiltinFileQueryTests()
	{
		typeof(StreamingAssetsHelper).GetField("_isInit", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
		((IDictionary)typeof(StreamingAssetsHelper).GetField("_packages", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
		// CompareFileCRC is static, so it is reset here and again after the CRC checks.
		GameQueryServices.CompareFileCRC = false;
	}

	[Fact]
	public void ShippedFilesAreFoundByNameAndByCrc()
	{
		WriteResource("BuildinFileManifest.json",
			"{\"BuildinFiles\":[{\"PackageName\":\"DefaultPackage\",\"FileName\":\"ui.bundle\",\"FileCRC32\":\"1234\"}]}");
		YooAsset.IBuildinQueryServices query = new GameQueryServices();

		Assert.True(query.Query("DefaultPackage", "ui.bundle", "9999"));
		Assert.False(query.Query("DefaultPackage", "other.bundle", "1234"));
		Assert.False(query.Query("OtherPackage", "ui.bundle", "1234"));
		GameQueryServices.CompareFileCRC = true;
		Assert.True(query.Query("DefaultPackage", "ui.bundle", "1234"));
		Assert.False(query.Query("DefaultPackage", "ui.bundle", "9999"));
		GameQueryServices.CompareFileCRC = false;
	}

	[Fact]
	public void WithoutAManifestNothingIsShipped()
	{
		Assert.False(new GameQueryServices().Query("DefaultPackage", "ui.bundle", "1234"));
	}
}
