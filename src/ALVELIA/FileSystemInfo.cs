/*
 * Holds a file's name, size and md5 as plain public fields.
 */
namespace ALVELIA
{
    public class FileSystemInfo
    {
        public string fileName = "";    //文件名
        public int size;                //大小
        public string md5 = "";

    }
}
