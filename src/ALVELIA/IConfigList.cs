/*
 * Declares an internal contract with Load(path) and a parameterless LinkInfo method.
 */
namespace ALVELIA
{
    interface IConfigList
    {
        void Load(string path);
        void LinkInfo();
    }
}
