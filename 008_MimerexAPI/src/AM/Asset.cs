/*
 * Static facade over IAssetService: each method hands its arguments to ActionInvoker in a lambda
 * that calls the matching service method, returning the result where there is one and adding no
 * logic.
 */
using System.Collections.Generic;
using Mimerex.API.AM.Service;
using Mimerex.API.Utils;

namespace Mimerex.API.AM
{
	public static class Asset
	{
	    public static void SendMessage(string from, string subject, string text, List<string> bcc, List<Rebex.Mail.Attachment> attachments = null)
	    {
	        ActionInvoker<IAssetService>.InvokeAction((IAssetService service) => service.SendMessage(from, subject, text, bcc, attachments));
	    }

	    public static string ReplaceMyAsset(string text, string myAsset)
	    {
	        return ActionInvoker<IAssetService>.InvokeAction(service => service.ReplaceMyAsset(text, myAsset));
	    }
	}
}
