namespace ALVELIA
{
    /// <summary>
    /// One row of a config table; id is filled from an "id" column when the table has one.
    /// </summary>
    public abstract class ConfigRow
    {
        public int id;

        public abstract void Parse(CSV csv, int line);

        public virtual int GetKeyID()
        {
            return id;
        }

        public virtual void LinkInfo()
        {
        }
    }
}
