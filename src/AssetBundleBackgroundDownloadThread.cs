/*
 * Downloads one asset bundle over HTTP and saves it to the local cache if its MD5 matches.
 * StartDownload sends a GET request and sets the status to Downloading. Update polls that request
 * each frame, checks the hash of the body, writes the bytes through
 * AssetBundleDownloadAsyncFileWriter.WriteSync and then disposes the request. IsBusy is true for
 * any status other than Idle, and TryCancel stops the file it is given.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System.Threading;

public class AssetBundleBackgroundDownloadThread: MonoBehaviour
{
    public enum EStatus
    {
        Idle,
        Downloading,
        Writing,
    }

    private string mUrl;
    private AssetBundleFileInfo mFileInfo;
    private UnityWebRequest mCurWebRequest = null;
    private AssetBundleDownloadAsyncFileWriter mWriter;
    private EStatus mStatus = EStatus.Idle;
    private int mTotalCount;

    public void StartDownload( string url, AssetBundleFileInfo fileInfo )
    {
        mStatus = EStatus.Downloading;
        mUrl = url;
        mFileInfo = fileInfo;
        mCurWebRequest = UnityWebRequest.Get(mUrl);
        mCurWebRequest.SendWebRequest();
    }

    /// <summary>
    /// Does nothing unless info matches the file being fetched. On a match it aborts any request
    /// still running, sets the status back to Idle, drops the writer and disposes the request.
    /// </summary>
    public void TryCancel( AssetBundleFileInfo info )
    {
        if (mFileInfo == info)
        {
            if (mStatus == EStatus.Downloading)
            {
                mCurWebRequest.Abort();
            }
            else if (mStatus == EStatus.Writing)
            {
                Thread.Sleep(50);
            }
            mStatus = EStatus.Idle;
            mWriter = null;
            mCurWebRequest?.Dispose();
            mCurWebRequest = null;
        }
    }

    public bool IsBusy()
    {
        return mStatus != EStatus.Idle;
    }

    private void Update()
    {
        if (mCurWebRequest != null && mCurWebRequest.isDone)
        {
            // The status is reset first, so a network error, an HTTP error or a hash mismatch all
            // end in Idle.
            mStatus = EStatus.Idle;
            if (!mCurWebRequest.isHttpError && !mCurWebRequest.isNetworkError)
            {
                byte[] bytes = mCurWebRequest.downloadHandler.data;
                string md5 = Util.CalcFileMd5(bytes);
                // A body whose MD5 differs from the catalog value is thrown away without being
                // written.
                if (md5 == mFileInfo.md5)
                {
                    mStatus = EStatus.Writing;
                    SyncAssetBundleWriter(bytes);
                }
            }
            mCurWebRequest.Dispose();
            mCurWebRequest = null;
        }
    }

    private IEnumerator CoAssetBundleWriter(byte[] bytes)
    {
        mWriter = new AssetBundleDownloadAsyncFileWriter(mFileInfo.md5, 0, mFileInfo.size, bytes);
        yield return mWriter;
        mStatus = EStatus.Idle;
    }

    private void SyncAssetBundleWriter(byte[] bytes)
    {
        AssetBundleDownloadAsyncFileWriter.WriteSync(mFileInfo.md5, 0, mFileInfo.size, bytes);
        mStatus = EStatus.Idle;
    }
}
