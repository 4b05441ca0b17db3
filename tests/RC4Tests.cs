/*
 * Checks that RC4Util round-trips bytes with its default key and that bytes encrypted with another
 * key stay scrambled when decrypted with the default key. A length argument limits the change to
 * the first bytes, and a length past the end covers the whole array.
 */
using System.Text;
using Xunit;

public class RC4Tests
{
	private static readonly byte[] Plain = Encoding.UTF8.GetBytes("config table bytes");

	[Fact]
	public void EncryptThenDecryptRestoresTheBytes()
	{
		byte[] data = (byte[])Plain.Clone();
		RC4Util.Encrypt(ref data);
		Assert.NotEqual(Plain, data);
		RC4Util.Decrypt(ref data);
		Assert.Equal(Plain, data);

		byte[] keyed = (byte[])Plain.Clone();
		RC4Util.Encrypt("other key", ref keyed);
		Assert.NotEqual(Plain, keyed);
		RC4Util.Decrypt(ref keyed);
		// The default-key decrypt leaves bytes encrypted under "other key" unreadable.
		Assert.NotEqual(Plain, keyed);
	}

	[Fact]
	public void OnlyTheFirstLenBytesChangeAndTooLongMeansAll()
	{
		byte[] data = (byte[])Plain.Clone();
		RC4Util.Encrypt(ref data, 3);
		Assert.NotEqual(Plain[..3], data[..3]);
		Assert.Equal(Plain[3..], data[3..]);

		byte[] whole = (byte[])Plain.Clone();
		byte[] past = (byte[])Plain.Clone();
		RC4Util.Encrypt("k", ref whole);
		// The text is 18 bytes, so a length of 1000 acts like no length and gives the same output
		// as whole.
		RC4Util.Encrypt("k", ref past, 1000);
		Assert.Equal(whole, past);
	}
}
