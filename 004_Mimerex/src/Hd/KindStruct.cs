namespace Mimerex.Hd
{
    /// <summary>
    /// A property kind as the reporting views pivot it: the kind id names the pivot column
    /// (PROP.[id]) and the data type id comes with it.
    /// </summary>
    public struct KindStruct
    {
        public int KindDataTypeId;
        public int lintKindId;

        /// <summary>The pivot column name, i.e. the kind id.</summary>
        public override string ToString()
        {
            return lintKindId.ToString();
        }

        /// <summary>The column of the pivoted PROP source that holds this kind's value, followed by a space.</summary>
        public string ToStringName()
        {
            return "PROP.[" + lintKindId + "] ";
        }
    }
}
