namespace Mimerex.WebApp.Models.AM.SoftwareLicenses
{
    /// <summary>
    /// tSwPresence: how a software profile holds a product (rows 1 allowed, 2 required,
    /// 3 forbidden).
    /// </summary>
    public enum SwPresence
    {
        Allowed = 1,
        Required = 2,
        Disallowed = 3,
    }

    /// <summary>
    /// tblProduct.lintProductTypeId of a product that needs no licence (the licence queries of the
    /// product detail and the licence repository compare with 2 likewise).
    /// </summary>
    public enum NodeType
    {
        NT_PC = 2,
    }

    /// <summary>The node property (tblKind.intKindCode) that holds the cost centre (NodeCust.CostCenter).</summary>
    public static class DBNodeTablesCustomCols
    {
        public const int TableKindCode = (int)Mimerex.API.AM.Model.Kind.KindCode.Centre;
    }
}
