/*
 * Turns delimited text into rows of strings indexed by a header line, and hands out single cells
 * converted to strings, numbers, bools or list types. A missing row or column gives an empty or
 * zero result. The constructor splits the text on '\n' and takes the first line as column names.
 * It keeps only data lines whose field count matches the header, and skips lines starting with '#'
 * and blank lines. PushHead and PushData fill the same header and row store from code, and Save
 * writes it back tab-separated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
namespace ALVELIA
{
    /// <summary>
    /// One kept data line, holding its field strings in column order; ToString only formats them
    /// for logging.
    /// </summary>
    class Row
    {
        public List<string> values = new List<string>();
        public override string ToString()
        {
            string str = "[line]";
            for (int i = 0; i < values.Count; i++)
            {
                str += values[i] + ",";
            }
            return str;
        }
    }

    public class CSV
    {
        private string mFileName = null;
        /// <summary>
        /// Column names in file order. A name's position is the index into each Row's values, so
        /// every kept row has exactly this many entries.
        /// </summary>
        private string[] mHeadNames;
        private List<Row> mRows = new List<Row>();

        public CSV()
        {
        }

        public CSV(string fileName, string s, char delta)
        {
            mFileName = fileName;
            //方便excel 写注释
            var lines = s.Split('\n');
            mHeadNames = lines[0].Split(delta);
            //处理head ,windows记事本会带回车字符，手机文本编辑器有时会隔行注释
            for (int i = 0; i < mHeadNames.Length; i++)
            {
                mHeadNames[i].Replace("\n", "");
                // Header cells are trimmed, so a trailing '\r' from a CRLF line ending is removed
                // from the last name; data cells are not trimmed here.
                mHeadNames[i] = mHeadNames[i].Trim();
            }

            //第一行是head，从1开始
                
            for (int i = 1; i < lines.Length; i++)
            {
                // Comment lines and blank lines are dropped before the field count check; this
                // includes the empty piece after a final '\n'.
                if (lines[i].StartsWith("#") || string.IsNullOrWhiteSpace(lines[i]))
                    continue;
                var strLine = lines[i].Split(delta);
                // A line whose field count differs from the header is skipped without a log. For
                // example, 3 fields under a 4-column header drop that line, and so does a value
                // that contains the delimiter.
                if (strLine.Length != mHeadNames.Length)
                {
                    continue;
                }
                Row row = new Row();
                row.values = new List<string>();
                for (int j = 0; j < strLine.Length; j++)
                {
                    row.values.Add(strLine[j]);
                }
                mRows.Add(row);
            }
        }

        public int GetRowNum()
        {
            return mRows.Count;
        }

        public int GetNameIndex(string name)
        {
            for (int i = 0; i < mHeadNames.Length; i++)
            {
                if (mHeadNames[i] == name)
                {
                    return i;
                }
            }
            // An unknown column name gives -1, which GetRowValue reads as an empty value.
            return -1;
        }

        /// <summary>
        /// The row index is checked only against the upper bound. A missing column logs an error
        /// unless the name is "id", which may be absent silently. In both cases the result is "".
        /// </summary>
        public string GetRowValue(int i, string name)
        {
            if (i < mRows.Count)
            {
                int id = GetNameIndex(name);
                if (id != -1)
                    return mRows[i].values[id];
                else {
                    if(name!= "id")
                    {
                        Debug.LogError(mFileName + "-GetRowValueFailed:"+name);
                    }
                }
            }
            return "";
        }
        /// <summary>
        /// Reads by column position instead of by name and strips surrounding double quotes; the
        /// column index itself is not checked.
        /// </summary>
        public void GetRowValue(int row, int column, out string v)
        {
            if (row < mRows.Count)
            {
                v = mRows[row].values[column].TrimStart('\"').TrimEnd('\"');
            }
            else
            {
                v = "";
            }
        }
        public void GetRowValue(int row, int column, out uint v)
        {
            if (row < mRows.Count)
            {
                string strV = mRows[row].values[column];
                // Unlike the name-based uint overload, this one uses Parse, so non-numeric text
                // throws instead of giving 0.
                v = uint.Parse(strV);
            }
            else
            {
                v = 0;
            }
        }

        /// <summary>
        /// Base for the list overloads and the auto-parser. It turns the two-character text \n into
        /// a real newline, strips surrounding quotes, then drops a trailing '\r' left by CRLF
        /// endings on the last column.
        /// </summary>
        public void GetRowValue(int i, string name, out string v)
        {
            if (i < mRows.Count)
            {
                v = GetRowValue(i, name);
                v = v.Replace("\\n", "\n").TrimStart('\"').TrimEnd('\"');
            }
            else
            {
                v = "";
            }
            // 去除可能存在的windows回车符
            v = v.TrimEnd('\r');
            
        }

        /// <summary>
        /// StringList and ConfigMaterialList receive the cleaned string from the string overload,
        /// so an empty or missing cell is parsed as "".
        /// </summary>
        public void GetRowValue(int i, string name, out StringList v)
        {
            string vstr = "";
            GetRowValue(i, name, out vstr);
            v = new StringList();
            v.Parse(vstr);
        }

        public void GetRowValue(int i, string name, out ConfigMaterialList v)
        {
            string vstr = "";
            GetRowValue(i, name, out vstr);
            v = new ConfigMaterialList();
            v.Parse(vstr);
        }

        /// <summary>
        /// Empty or missing cells give 0, and text that fails TryParse also leaves 0. The
        /// KeyNotFoundException catch logs and gives 0 as well.
        /// </summary>
        public void GetRowValue(int i, string name, out uint v)
        {
            try
            {
                if (i < mRows.Count)
                {
                    string str = GetRowValue(i, name);
                    if (str == "")
                    {
                        v = 0;
                    }
                    else
                    {
                        uint.TryParse(str, out v);
                    }
                }
                else
                {
                    v = 0;
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            {
                Debug.Log("key not found=" + ex);
                v = 0;
            }
        }
        /// <summary>
        /// def covers a missing row or an empty cell, but text that fails int.TryParse gives 0, not
        /// def. For example, def 5 with cell "abc" yields 0.
        /// </summary>
        public void GetRowValue(int i, string name, out int v, int def = 0)
        {
            try
            {
                if (i < mRows.Count)
                {
                    string str = GetRowValue(i, name);
                    if (str == "")
                    {
                        v = def;
                    }
                    else
                    {
                        int.TryParse(str, out v);
                    }
                }
                else
                {
                    v = def;
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            {
                Debug.Log("key not found=" + ex);
                v = def;
            }
        }
        /// <summary>
        /// float.TryParse without a culture argument uses the current culture, so how a decimal
        /// separator is read depends on it.
        /// </summary>
        public void GetRowValue(int i, string name, out float v)
        {
            try
            {
                if (i < mRows.Count)
                {
                    string str = GetRowValue(i, name);
                    if (str == "")
                    {
                        v = 0;
                    }
                    else
                    {
                        float.TryParse(str, out v);
                    }
                }
                else
                {
                    v = 0;
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            {
                Debug.Log("key not found=" + ex);
                v = 0;
            }
        }
        public void GetRowValue(int i, string name, out long v)
        {
            try
            {
                if (i < mRows.Count)
                {
                    string str = GetRowValue(i, name);
                    if (str == "")
                    {
                        v = 0;
                    }
                    else
                    {
                        long.TryParse(str, out v);
                    }
                }
                else
                {
                    v = 0;
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException ex)
            {
                Debug.Log("key not found=" + ex);
                v = 0;
            }
        }
        /// <summary>
        /// The lowercased cell counts as true when it contains "true" or a '1' anywhere. So "True",
        /// "1" and "10" give true, while "yes", "0" or an empty cell give false.
        /// </summary>
        public void GetRowValue(int i, string name, out bool v)
        {
            try
            {
                if (i < mRows.Count)
                {

                    string str = GetRowValue(i, name).ToLower();
                    if (str.Contains("true") || str.Contains("TRUE") || str.Contains("1"))
                    {
                        v = true;
                    }
                    else
                    {
                        v = false;
                    }
                }
                else
                {
                    v = false;
                }
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                Debug.Log("key not found=" + name);
                v = false;
            }
        }

        // 保存CSV使用
        public void PushHead(params string[] headValues)
        {
            // Replaces the header outright. Rows pushed earlier keep their length, and later
            // PushData calls are checked against the new count.
            mHeadNames = headValues;
        }

        public void PushData(params string[] dataValues)
        {
            // Rows whose length differs from the header are rejected with an error log, which
            // keeps each pushed row's field count equal to the header that Save uses for line
            // breaks.
            if (dataValues.Length == mHeadNames.Length)
            {
                Row rows = new Row();
                foreach (var data in dataValues)
                {
                    rows.values.Add(data);
                }
                mRows.Add(rows);
            }
            else
            {
                Debug.LogError("CSV PushData not equal");
            }
        }

        /// <summary>
        /// Builds the whole text in memory, with a tab between fields and '\n' after the last
        /// column. For example, header a,b and row 1,2 give "a\tb\n1\t2\n". A write failure is
        /// logged, not thrown.
        /// </summary>
        public void Save(string path)
        {
            var str = "";
            for (int i = 0; i < mHeadNames.Length; i++)
            {
                var headname = mHeadNames[i];
                str += headname + (i == mHeadNames.Length - 1 ? "\n" : "\t");
            }
            foreach (var rows in mRows)
            {
                for (int i = 0; i < rows.values.Count; i++)
                {
                    var value = rows.values[i];
                    str += value + (i == mHeadNames.Length - 1 ? "\n" : "\t");
                }
            }

            try
            {
                File.WriteAllText(path, str);
            }
            catch (Exception e)
            {
                Debug.LogError(e.ToString());
            }
        }
    }
}
