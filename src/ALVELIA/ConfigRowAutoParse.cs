/*
 * Fills a config row from one CSV line by reflection. Each public field of the runtime type is
 * read from the column with the same name and converted according to the field's type. Parse hands
 * off to ParseVariables, which walks the fields and calls SetField for each. SetField picks a
 * CSV.GetRowValue overload or a list parser, so a missing or empty column yields zero, false, an
 * empty string or an empty list. An enum value that does not parse, or a field type no branch
 * recognises, is logged and the field keeps its previous value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ALVELIA
{
    // 自动分析
    public class ConfigRowAutoParse : ConfigRow
    {
        public override void Parse(CSV csv, int line)
        {
            ParseVariables(csv, line);
        }

        protected void ParseVariables(CSV csv, int line)
        {
            // GetFields with no arguments returns public fields only, so private or protected
            // fields are never filled from the CSV.
            var fields = this.GetType().GetFields();
            foreach (var fieldInfo in fields)
            {
                SetField(csv, line, fieldInfo);
            }
        }

        protected void SetField(CSV csv, int line, System.Reflection.FieldInfo fieldInfo)
        {
            var name = fieldInfo.Name;
            // A leading underscore is dropped from the field name, so a field named _id reads the
            // column "id".
            if (name[0] == '_')
            {
                name = name.Substring(1);
            }

            // Built-in types and some custom types are matched by their short type Name, the
            // others by exact Type. The chain runs in order and the first match wins.
            if (fieldInfo.FieldType.Name == "Int32")
            {
                int i = 0;
                csv.GetRowValue(line, name, out i, 0);
                fieldInfo.SetValue(this, i);
            }
            else if (fieldInfo.FieldType.Name == "UInt32")
            {
                uint i = 0;
                csv.GetRowValue(line, name, out i);
                fieldInfo.SetValue(this, i);
            }
            else if (fieldInfo.FieldType.Name == "String")
            {
                string str = "";
                csv.GetRowValue(line, name, out str);
                fieldInfo.SetValue(this, str);
            }
            else if (fieldInfo.FieldType.Name == "Single")
            {
                float i = 0;
                csv.GetRowValue(line, name, out i);
                fieldInfo.SetValue(this, i);
            }
            else if (fieldInfo.FieldType.Name == "Boolean")
            {
                bool v = false;
                csv.GetRowValue(line, name, out v);
                fieldInfo.SetValue(this, v);
            }
            else if (fieldInfo.FieldType.Name == nameof(StringList))
            {
                string str = "";
                csv.GetRowValue(line, name, out str);
                StringList list = new StringList();
                list.Parse(str);
                fieldInfo.SetValue(this, list);
            }
            else if (fieldInfo.FieldType == typeof(StringVariable))
            {
                StringVariable varr = new StringVariable();
                // The cell text is written straight into the new StringVariable's content through
                // the string overload, then the object is stored in the field.
                csv.GetRowValue(line, name, out varr.content);
                fieldInfo.SetValue(this, varr);
            }
            else if (fieldInfo.FieldType == typeof(ConfigMaterialList))
            {
                string str = "";
                csv.GetRowValue(line, name, out str);
                ConfigMaterialList mlist = new ConfigMaterialList();
                mlist.Parse(str);
                fieldInfo.SetValue(this, mlist);
            }
            else if (fieldInfo.FieldType.Name == nameof(KeyValueList))
            {
                string str = "";
                csv.GetRowValue(line, name, out str);
                KeyValueList list = new KeyValueList();
                list.Parse(str);
                
                fieldInfo.SetValue(this, list);
            }
            else if (fieldInfo.FieldType == typeof(List<int>))
            {
                string content = "";
                csv.GetRowValue(line, name, out content);
                var list = new List<int>();
                // A cell such as "1|2;;x" splits on '|' or ';'. The empty piece is skipped and "x"
                // logs a type error, leaving the list [1, 2].
                var strValues = content.Split('|', ';');
                foreach (var strValue in strValues)
                {
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        int v = 0;
                        if (int.TryParse(strValue, out v))
                        {
                            list.Add(v);
                        }
                        else
                        {
                            Debug.LogError("数值类型错误:" + fieldInfo.Name);
                        }
                    }
                }
                fieldInfo.SetValue(this, list);
            }
            else if (fieldInfo.FieldType == typeof(List<float>))
            {
                string content = "";
                csv.GetRowValue(line, name, out content);
                var list = new List<float>();
                var strValues = content.Split('|', ';');
                foreach (var strValue in strValues)
                {
                    if (!string.IsNullOrEmpty(strValue))
                    {
                        float v = 0;
                        if (float.TryParse(strValue, out v))
                        {
                            list.Add(v);
                        }
                        else
                        {
                            Debug.LogError("数值类型错误:" + fieldInfo.Name);
                        }
                    }
                }
                fieldInfo.SetValue(this, list);
            }
            else if (fieldInfo.FieldType == typeof(EPlatform))
            {
                string str = "";
                csv.GetRowValue(line, name, out str);
                EPlatform platform;
                // On a failed enum parse, nothing is assigned, so the field keeps its initial
                // value, unlike the branches above.
                if (Enum.TryParse(str, out platform))
                {
                    fieldInfo.SetValue(this, platform);
                }
                else
                {
                    Debug.LogError("EPlatform parse failed:" + str);
                }
            }
            else if (fieldInfo.FieldType.Name == "Int64")
            {
                long i = 0;
                csv.GetRowValue(line, name, out i);
                fieldInfo.SetValue(this, i);
            }
            else
            {
                // Any other field type, such as double or an array, is reported and left at its
                // current value.
                Debug.LogError("无法解析的类型:" + fieldInfo.Name + ", type=" + fieldInfo.FieldType.Name);
            }
        }
    }
}
