/*
 * Defines asset bundle load states and success/failure callbacks that receive an
 * AssetBundleFileInfo.
 */
using UnityEngine;
using System.Security.Cryptography;

public enum EAssetBundleLoadStatus
{
    Loading,
    Success,
    Failed,
}

public interface IAssetBundleLoader
{
    void OnSuccess(AssetBundleFileInfo ab);
    void OnFailed(AssetBundleFileInfo ab);
}
