using System.Collections.Generic;
using UnityEngine;

namespace ALVELIA
{
    /// <summary>
    /// Material entries "id-count" or "id=count" separated by ';' or '|', for example "1001-2;1002=5",
    /// kept in their order.
    /// </summary>
    public class ConfigMaterialList
    {
        public List<(int id, int count)> values = new List<(int id, int count)>();

        public void Parse(string content)
        {
            foreach (var part in content.Split(';', '|'))
            {
                if (string.IsNullOrEmpty(part))
                {
                    continue;
                }
                var pair = part.Contains('=') ? part.Split('=') : part.Split('-');
                int id = 0, count = 0;
                if (pair.Length == 2 && int.TryParse(pair[0], out id) && int.TryParse(pair[1], out count))
                {
                    values.Add((id, count));
                }
                else
                {
                    // A bad entry is logged and dropped, as ConfigRowAutoParse does for List<int>.
                    Debug.LogError("材料格式错误:" + part);
                }
            }
        }
    }
}
