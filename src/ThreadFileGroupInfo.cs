using System.Collections.Generic;
using UnityEngine.Networking;

/// <summary>
/// The files one download worker fetches together, and how many times the group was retried.
/// </summary>
public class ThreadFileGroupInfo
{
	public class ThreadFileInfo
	{
		public string url;

		public AssetBundleFileInfo fileInfo;

		public IAssetBundleLoader cb;

		public UnityWebRequest webRequest;
	}

	public List<ThreadFileInfo> fileList = new List<ThreadFileInfo>();

	public int curRetryCount;
}
