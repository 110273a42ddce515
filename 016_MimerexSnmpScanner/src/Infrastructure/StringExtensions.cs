namespace Mimerex.Snmp.Scanner.Infrastructure
{
    public static class StringExtensions
    {
        /// <summary>
        /// Turns a property name into the identifier used in a REST API $filter. An OData
        /// identifier can't hold spaces, hyphens or parentheses, and the REST API matches property
        /// names with those removed, so "MAC addresses" becomes "MACaddresses".
        /// </summary>
        public static string EscapeForRequest(this string propertyName)
        {
            return propertyName?.Replace(" ", "").Replace("-", "").Replace("(", "").Replace(")", "");
        }
    }
}
