/*
 * Records, per scene, the asset keys requested and the time each was first added, and writes them
 * as key|time lines to a text file under the project data folder. Info parses one such line back
 * into a key and an optional time, and the static commonParser lets callers reuse one Info for
 * that. GetPreloadTime gives the configured preloadTime when AppSetting.assetBackgroundLoad is
 * set, and 120 seconds otherwise.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ALVELIA
{
    public class AssetRecordList
    {
        public static AssetRecordList.Info commonParser = new AssetRecordList.Info();
        private string mSceneName;
        private bool mBegin = false;
        /// <summary>
        /// Times recorded in AddKey are offsets from construction, not from startup.
        /// </summary>
        private float mBeginTime;

        public static float preloadTime = 10.0f;
        public static float GetPreloadTime()
        {
            if (AppSetting.assetBackgroundLoad)
            {
                return preloadTime;
            }
            return 120;
        }

        public class Info
        {
            public string key = "";
            public float time;

            //将解析方式放在这里而非AssetRecord类中的目的是防止录制加载AB资产和加载AssetRecord的执行顺序冲突导致找不到资产
            public void Parse(string content)
            {
                // Fields are reset before parsing, so a reused parser such as commonParser never
                // keeps values from an earlier line. Empty input leaves key "" and time 0.
                key = "";
                time = 0;
                if (string.IsNullOrEmpty(content))
                {
                    return;
                }

                var stringList = new StringList();
                stringList.Parse(content);

                // One variable is a key with time 0, and two are a key and a time. Any other count
                // logs an error and keeps the reset values.
                if (stringList.variables.Count == 1)
                {
                    key = stringList.variables[0].strValue;
                    time = 0;
                }
                else if (stringList.variables.Count == 2)
                {
                    key = stringList.variables[0].strValue;
                    time = stringList.variables[1].floatValue;
                }
                else
                {
                    Debug.LogError("AssetRecordList info parse failed:" + content);
                    return;
                }
            }
        }
        private List<AssetRecordList.Info> mKeyList = new List<AssetRecordList.Info>();

        public AssetRecordList(string sceneName)
        {
            mSceneName = sceneName;
            mBeginTime = Time.realtimeSinceStartup;
        }

        public void AddKey(string key)
        {
            // A repeated key keeps its first entry and time; FindKey scans the list in order.
            if (FindKey(key) == null)
            {
                AssetRecordList.Info info = new AssetRecordList.Info();
                info.key = key;
                info.time = Time.realtimeSinceStartup - mBeginTime;
                mKeyList.Add(info);
            }
        }
        public AssetRecordList.Info FindKey(string key)
        {
            foreach (var info in mKeyList)
            {
                if (info.key == key)
                {
                    return info;
                }
            }
            return null;
        }

        public void SaveLoadedStreamName()
        {
            // One file per scene name under Application.dataPath, each line as key|time;
            // WriteAllLines replaces any previous file.
            string path = string.Format("{0}/Bundles/script/bundles/room_assets_list/{1}.txt", Application.dataPath, mSceneName);
            List<string> lines = new List<string>();
            foreach (var info in mKeyList)
            {
                lines.Add(info.key + "|" + info.time);
            }
            File.WriteAllLines(path, lines.ToArray());
        }
    }
}
