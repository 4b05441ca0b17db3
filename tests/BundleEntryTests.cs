/*
 * Entries are written one after another into one stream and read back in the same order, since
 * BinaryReader reads sequentially. Twin is ALVELIA.AssetBundleFileInfo, and the unqualified name
 * is the global type, so each check runs on both.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;
using Twin = ALVELIA.AssetBundleFileInfo;

/// <summary>The catalog entry and the Xor stream, each checked in both of its versions.</summary>
public class BundleEntryTests : HostTest
{
	[Fact]
	public void EntriesRoundTripThroughExportAndNameTheirMd5()
	{
		var entry = new AssetBundleFileInfo { index = 1, fileName = "ui/main.ab", size = 2097152, md5 = "abc", fileType = 1, enscryptType = AssetBundleFileInfo.EscryptType.Xor, enscryptParameter = 9 };
		entry.depAssetIndexList.Add(0);
		var twin = new Twin { index = 1, fileName = "ui/main.ab", size = 2097152, md5 = "abc", enscryptType = Twin.EscryptType.Offset };
		twin.depAssetIndexList.Add(0);
		var stream = new MemoryStream();
		var writer = new BinaryWriter(stream);
		entry.Export(writer);
		twin.Export(writer);
		// Both entries share the stream, so it is rewound once and read in write order.
		stream.Position = 0;
		var reader = new BinaryReader(stream);
		var entryBack = new AssetBundleFileInfo();
		entryBack.Import(reader);
		var twinBack = new Twin();
		twinBack.Import(reader);

		Assert.Equal(("ui/main.ab", 9, AssetBundleFileInfo.EscryptType.Xor), (entryBack.fileName, entryBack.enscryptParameter, entryBack.enscryptType));
		Assert.Equal(new List<int> { 0 }, entryBack.depAssetIndexList);
		Assert.Equal(Twin.EscryptType.Offset, twinBack.enscryptType);
		// The MD5 goes before the extension: "ui/main.ab" with md5 "abc" becomes
		// "ui/main_md5_abc.ab".
		Assert.Equal("ui/main_md5_abc.ab", entryBack.GetFileNameWithMd5());
		Assert.Equal("ui/main_md5_abc.ab", twinBack.GetFileNameWithMd5());
		Assert.True(entryBack.IsUI());
		// Each dependency index is followed by ";", giving "0;" for the single index 0.
		Assert.Equal("0;", twinBack.GetDepIndexListString());

		var dep = new AssetBundleFileInfo { fileName = "dep.ab", size = 1048576 };
		// Sizes are reported in MB: 2097152 bytes gives 2.0, and the 1048576-byte dependency gives
		// depSize 1.0. The entry's own place in the list does not count as a dependency.
		var json = entry.ToJson(new List<AssetBundleFileInfo> { dep, entry });
		Assert.Equal(2.0, (double)json["size"]);
		Assert.Equal("dep.ab", (string)json["depList"][0]["name"]);
		Assert.Equal(1.0, (double)json["depSize"]);

		// A name with no dot has no extension to insert before, so the result is empty and an
		// error is logged.
		Assert.Equal("", new AssetBundleFileInfo { fileName = "nodot" }.GetFileNameWithMd5());
		Assert.Contains(errors, e => e.Contains("GetFileNameWithMd5 is wrong:nodot"));
	}

	[Fact]
	public void PercentSumsTheDependencies()
	{
		var entry = new AssetBundleFileInfo { size = 100 };
		entry.depList.Add(new AssetBundleFileInfo { size = 300 });
		entry.depList.Add(new AssetBundleFileInfo { size = 200 });
		var twin = new Twin { size = 100 };
		twin.depList.Add(new Twin { size = 300 });
		twin.depList.Add(new Twin { size = 200 });
		// Progress is weighted by bytes over the 600-byte total of the entry and its dependencies;
		// here 500 of them count.
		Assert.Equal(500f / 600f, entry.percent);
		Assert.Equal(500f / 600f, twin.percent);
	}

	[Fact]
	public void XorStreamsMaskOnlyTheRangeTheyAreGiven()
	{
		byte[] data = { 1, 2, 3, 4, 5, 6, 7, 8 };
		foreach (bool global in new[] { true, false })
		{
			string path = Path.Combine(temp, "xor" + global);
			byte[] buffer = (byte[])data.Clone();
			// Both versions take the mask 0x0f. Two writes of 3 and 5 bytes check that masking
			// continues across calls.
			using (FileStream output = global ? new AssetBundleEncryptStream(0x0f, path, FileMode.Create) : new ALVELIA.AssetBundleEncryptStream(0x0f, path, FileMode.Create))
			{
				output.Write(buffer, 0, 3);
				output.Write(buffer, 3, 5);
			}
			Assert.Equal(System.Array.ConvertAll(data, b => (byte)(b ^ 0x0f)), File.ReadAllBytes(path));
			// Writing must leave the caller's buffer unmasked.
			Assert.Equal(data, buffer);

			var back = new byte[10];
			using (FileStream input = global ? new AssetBundleEncryptStream(0x0f, path, FileMode.Open) : new ALVELIA.AssetBundleEncryptStream(0x0f, path, FileMode.Open))
			{
				// Reads at offsets 1 and 4 fill only their ranges, so back[0] and back[9] stay
				// zero.
				input.Read(back, 1, 3);
				input.Read(back, 4, 5);
			}
			Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 0 }, back);
		}
	}
}
