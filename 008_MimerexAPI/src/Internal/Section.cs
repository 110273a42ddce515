/*
 * Static facade over ISectionService that validates a prefix or suffix string and adds message
 * tags through ActionInvoker.
 */
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Internal;

public class Section
{
    public static bool ValidatePrefixSuffix(string input)
    {
        return ActionInvoker<ISectionService>.InvokeAction(s => s.ValidatePrefixSuffix(input));
    }
    public static void AddMessageTags(string prefix, string suffix)
    {
        ActionInvoker<ISectionService>.InvokeAction(s => s.AddMessageTags(prefix, suffix));
    }
}
