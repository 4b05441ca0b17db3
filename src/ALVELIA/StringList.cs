/*
 * Splits a delimited string into StringVariable tokens and searches them by int or string value.
 * Either Parse overload stores the raw input in initContent and appends each non-empty piece to
 * variables, keeping entries from earlier calls.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ALVELIA
{
    public class StringList {
        public List<StringVariable> variables = new List<StringVariable>();
        public string initContent = "";

        public void Parse(string content) {
            initContent = content;
            // Any of '|', ';' or '=' splits: "a=1|b=2" gives a, 1, b, 2, and "1||2" drops the
            // empty middle piece.
            var pars = content.Split('|', ';', '=');

            for (int i = 0; i < pars.Length; i++) {
                string par = pars[i];
                if (!string.IsNullOrEmpty(par)) //防止出现空串
                {
                    //当出现多个连续的分隔符时，因为这里已经分隔了，所以不需要检测另外一个分割点，在StringVariable里面再进行
                    StringVariable v = new StringVariable();
                    v.content = par;
                    variables.Add(v);
                }
            }
        }

        public void Parse(string content, char splitor) {
            initContent = content;
            var pars = content.Split(splitor);

            for (int i = 0; i < pars.Length; i++) {
                string par = pars[i];
                if (!string.IsNullOrEmpty(par)) //防止出现空串
                {
                    //当出现多个连续的分隔符时，因为这里已经分隔了，所以不需要检测另外一个分割点，在StringVariable里面再进行
                    StringVariable v = new StringVariable();
                    v.content = par;
                    variables.Add(v);
                }
            }
        }

        public bool IsExists(int v) {
            for (int i = 0; i < variables.Count; i++) {
                // intValue is 0 for non-numeric tokens, so IsExists(0) is true whenever any token
                // fails to parse.
                if (variables[i].intValue == v) {
                    return true;
                }
            }
            return false;
        }

        public bool IsExists(string v) {
            for (int i = 0; i < variables.Count; i++) {
                // Compares the raw token text with ordinal string equality.
                if (variables[i].strValue == v) {
                    return true;
                }
            }
            return false;
        }
    }
}
