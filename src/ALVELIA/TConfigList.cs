/*
 * Holds one list of typed config rows built from tab-separated text. LoadContent parses each kept
 * data line into a new T in file order, then runs the LoadContentEnd hook, which subclasses can
 * override to post-process the filled list. Rows are looked up by key ID, and LinkInfo asks each
 * row to link itself.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace ALVELIA {
    public class TConfigList<T> : IConfigList where T : ConfigRow, new()
    {
        public void Load(string path)
        {
            if(mValues.Count == 0)
            {
                return;
            }
        }

        // 增加外部内容读取
        public void LoadContent(string path, string content)
        {
            // Clearing first means each call replaces the previous contents instead of appending
            // to them.
            mValues.Clear();
            var csv = new CSV(path, content, '\t');
            var num = csv.GetRowNum();
            for (int i = 0; i < num; ++i)
            {
                T row = new T();
                row.Parse(csv, i);
                mValues.Add(row);
            }
            LoadContentEnd();
        }

        protected virtual void LoadContentEnd()
        {
        }
        

        public List<T> values
        {
            get { return mValues; }
        }

        public T Find(int id)
        {
            return Find<T>(mValues, id);
        }

        //************ 一些工具方法
        private void ParseCSV(string path)
        {
        }


        private T0 Find<T0>(List<T0> container, int id) where T0 : ConfigRow
        {
            var length = container.Count;

            // Linear scan that returns the first row whose GetKeyID equals id, or null when none
            // does; a later row with a duplicate ID is never returned.
            for (int i = 0; i < length; ++i)
            {
                T0 row = container[i];
                if (row.GetKeyID() == id)
                {
                    return row;
                }
            }
            return null;
        }


        /// <summary>
        /// Only has effect after LoadContent has filled the list; on an empty list it does nothing.
        /// </summary>
        public void LinkInfo()
        {
            foreach (ConfigRow row in mValues)
            {
                row.LinkInfo();
            }
        }
        List<T> mValues = new List<T>();

    }
}
