namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The codes the asset-check queries build into their SQL: the Status (Asset check) kind, the
    /// user class, the status value whose assets are reported to their users, the "my assets" text.
    /// </summary>
    public static class tKind
    {
        public enum eKind
        {
            // tblNode.lintClassId of user objects (ObjectClass.Code.User; userClassId in ObjectRepository)
            CustObjectsType1 = 7,
            // tblKind.intKindCode of Status (Asset check) (Kind.KindCode.StatusAssetCheck)
            CustAssetCheckStatus = 178
        }

        public enum eKindValueBehavior
        {
            // tblKindValue.KindValueBehaviorId of the Pending asset-check status (AssetCheckStatusIds.Pending)
            Receiver = 1
        }

        public enum eAppString
        {
            // tString.iStringId of the "my assets" text (StringLoc.StringId)
            MyAssets = 67
        }
    }
}
