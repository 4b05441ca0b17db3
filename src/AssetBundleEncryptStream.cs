using System.IO;

/// <summary>
/// A FileStream that XORs every byte with a one-byte key. The same operation both masks and
/// unmasks.
/// </summary>
public class AssetBundleEncryptStream : FileStream
{
	private byte key;

	public AssetBundleEncryptStream(byte key, string path, FileMode mode, FileAccess access, FileShare share, int bufferSize, bool useAsync)
		: base(path, mode, access, share, bufferSize, useAsync)
	{
		this.key = key;
	}

	public AssetBundleEncryptStream(byte key, string path, FileMode mode)
		: base(path, mode)
	{
		this.key = key;
	}

	/// <summary>
	/// Only the bytes read, offset..offset+result, are XORed.
	/// </summary>
	public override int Read(byte[] array, int offset, int count)
	{
		int result = base.Read(array, offset, count);
		for (int i = offset; i < offset + result; i++)
		{
			array[i] ^= key;
		}
		return result;
	}

	/// <summary>
	/// Writes a masked copy of offset..offset+count, so the caller's buffer is left as it was.
	/// </summary>
	public override void Write(byte[] array, int offset, int count)
	{
		byte[] masked = new byte[count];
		for (int i = 0; i < count; i++)
		{
			masked[i] = (byte)(array[offset + i] ^ key);
		}
		base.Write(masked, 0, count);
	}
}
