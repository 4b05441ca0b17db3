using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Version, MD5 and small number and URL helpers shared by the settings and the bundle loaders.
/// </summary>
public static class Util
{
	public static string GetVersion()
	{
		return AppSetting.GetLocalVersion();
	}

	/// <summary>
	/// Lower-case hex MD5 of the file's bytes, as the catalog stores it.
	/// </summary>
	public static string GetFileMd5FromStream(string path)
	{
		using (FileStream stream = File.OpenRead(path))
		{
			return Convert.ToHexStringLower(MD5.HashData(stream));
		}
	}

	public static string CalcFileMd5(byte[] bytes)
	{
		return Convert.ToHexStringLower(MD5.HashData(bytes));
	}

	public static string MD5Service(string text)
	{
		return CalcFileMd5(Encoding.UTF8.GetBytes(text));
	}

	public static float FloatPrecision(float value, int digits)
	{
		return (float)Math.Round(value, digits);
	}

	/// <summary>
	/// A query suffix that makes each URL unique, so no cached copy is returned.
	/// </summary>
	public static string TimeStamp()
	{
		return Constant.LINK_SERVER_TIME + DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}
}
