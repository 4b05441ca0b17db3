using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

namespace ALVELIA
{
    /// <summary>
    /// Holds "key-value" or "key=value" pairs separated by ';' or '|', for example "atk=10;def-5".
    /// </summary>
    public class KeyValueList
    {
        public Dictionary<string, StringVariable> values = new Dictionary<string, StringVariable>();
        public void Parse(string content)
        {
            var parts = content.Split(';', '|');
            foreach (var part in parts)
            {
                // A pair is kept only when it splits into exactly two parts, so "a=b=c" or an
                // empty piece is silently dropped; a repeated key keeps the last value. With '='
                // the pair splits there alone, so "def=-5" keeps its minus sign.
                var pair = part.Contains('=') ? part.Split('=') : part.Split('-');
                if (pair.Length == 2)
                {
                    StringVariable strValue = new StringVariable();
                    strValue.content = pair[1];
                    values[pair[0]] = strValue;
                }
            }
        }

        public StringVariable GetValue(string key)
        {
            if (values.ContainsKey(key))
            {
                return values[key];
            }
            // Callers get null for a missing key and must check before reading content.
            return null;
        }

        public StringVariable GetValue(int key)
        {
            return GetValue(key.ToString());
        }

    }

}
