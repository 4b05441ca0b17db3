// Stand-in for SevenZip's CoderPropID, which src/SevenZip/CoderInterface.cs names; no caller names
// a member.
namespace SevenZip
{
    public enum CoderPropID
    {
    }
}
