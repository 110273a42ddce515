namespace Mimerex.API.Common.Helpers;

/// <summary>
/// Fixed names the code passes to outside services.
/// </summary>
public static class StringConstants
{
    public static class ThirdParty
    {
        public static class Microsoft
        {
            public static class EntraId
            {
                /// <summary>
                /// Microsoft Graph application permissions, by the names ApplicationTokenService
                /// resolves to their role ids.
                /// </summary>
                public static class Permissions
                {
                    public const string Mail_Send = "Mail.Send";
                }
            }
        }
    }
}
