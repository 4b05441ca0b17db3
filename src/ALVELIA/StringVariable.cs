/*
 * Wraps one raw text token and reads it as a string, float, int, Vector3 or string array,
 * converting again on every read. Numeric reads return 0 when the text does not parse.
 */
using UnityEngine;

namespace ALVELIA
{
    public class StringVariable {
        public string content;
        public string strValue {
            get { return content; }
        }
        public float floatValue {
            get {
                float v = 0;
                if (float.TryParse(content, out v)) return v;
                else return 0;
            }
        }
        public int intValue {
            get {
                int v = 0;
                if (int.TryParse(content, out v)) return v;
                else return 0;
            }
        }

        public Vector3 vectorValue {
            get {
                float v = 0.0f;
                Vector3 vec = new Vector3();

                string content = this.content;
                if (string.IsNullOrEmpty(content) == false)
                {
                    string[] fs = content.Split(',');
                    // Only exactly three comma parts make a vector: "1,2,3" gives (1,2,3) and
                    // "1,2" gives Vector3.zero. An unparsable part becomes 0.
                    if (fs.Length == 3)
                    {
                        float.TryParse(fs[0], out v);
                        vec.x = v;
                        float.TryParse(fs[1], out v);
                        vec.y = v;
                        float.TryParse(fs[2], out v);
                        vec.z = v;

                        return vec;
                    }
                }

                return Vector3.zero;
            }
        }
        public string[] stringArrayValue {
            // Splits on both ',' and '-' and keeps empty parts, so "1-2,3" gives 1, 2, 3.
            get { return content.Split(',', '-'); }
        }

    }
}
