using UnityEngine;

namespace ALVELIA
{
    //该类为统一接口
    public class Platform {
        /// <summary>
        /// 获取平台键名, iOS 返回 "IOS", android 返回 "ANDROID"
        /// </summary>
        /// <returns></returns>
        public static string GetPlatformKey() {
            // This desktop build always reports "PC" whatever the doc comment lists.
            return "PC";
        }

        /// <summary>
        /// 获取平台枚举类型, 对应 LoginCommon.EPlatform
        /// </summary>
        /// <returns></returns>
        public static int GetPlatformType() {
            // Fixed value for this build; it does not follow the numbering in EPlatform, where pc
            // is 1.
            return 2;
        }

        public static string GetIPv6(string ip, string port) {
            // Returns the address unchanged; port is ignored.
            return ip;
        }

        public static string GetSDCardRootPath() {
            // Empty here, so GetArchivePath always falls back to the persistent data path.
            return string.Empty;
        }
        /// <summary>
        /// Writable root for saved files: the SD card root if one is reported, otherwise
        /// Application.persistentDataPath.
        /// </summary>
        public static string GetArchivePath() {
            string path = GetSDCardRootPath();
            if (string.IsNullOrEmpty(path)) {
                path = Application.persistentDataPath;
            }
            return path;
        }

        /// <summary>
        /// 保存数据到keychain
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void KeychainSave(string key, string value) {

        }

        /// <summary>
        /// 获取keychain保存的数据
        /// </summary>
        /// <returns></returns>
        public static string KeychainGet(string key, string defaultValue) {

            // Nothing is stored, so the default is always returned.
            return defaultValue;
        }

        /// <summary>
        /// 从keychain中删除
        /// </summary>
        /// <returns></returns>
        public static void KeychainDelete(string key) {

        }
    }
}
