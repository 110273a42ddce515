/*
 * Builds and queues bulk HTML mail, and fills an asset-page link placeholder. SendMessage strips
 * script from the text and wraps it with AddHtmlTags in a full UTF-8 HTML document styled by the
 * repository's ServiceDesk_HtmlStyle. It then splits the BCC list with DivideByNumber and queues
 * one message per block through the injected mail queue. ReplaceMyAsset builds its link from the
 * repository's WebAppUrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Mimerex.API.Common.Email;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Utils;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AM.Service.Interfaces;

namespace Mimerex.API.AM.Service
{
	public class AssetService : ServiceBase, IAssetService
	{
		private readonly IMailQueueService mailQueueService;
		private readonly IPropertyRepository propertyRepository;

		public AssetService(IMailQueueService mailQueueService, IPropertyRepository propertyRepository)
		{
			this.mailQueueService = mailQueueService;
			this.propertyRepository = propertyRepository;
		}

		public void SendMessage(string from, string subject, string text, List<string> bcc, List<Rebex.Mail.Attachment> attachments = null)
		{
			Log.Trace("{from}, {subject}, {text}, {bcc}, {attachments}", from, subject, text, bcc, attachments);

			text = text.StripJavaScript(true);
			text = AddHtmlTags(text);

			var message = new Rebex.Mail.MailMessage
			{
				DefaultCharset = System.Text.Encoding.UTF8,
				Subject = subject,
				BodyHtml = text
			};

			message.From.Add(from);
			if (attachments != null)
				message.Attachments.AddRange(attachments);

			// Recipients go out in blocks of 400. With 950 addresses the blocks are 400, 400 and
			// 150, so the same message instance is queued three times with its Bcc replaced on
			// each pass. An empty list queues nothing, and a null list throws from LINQ.
			foreach (var item in this.DivideByNumber(bcc, 400))
			{
				message.Bcc = new Rebex.Mime.Headers.MailAddressCollection(String.Join(";", item));
				mailQueueService.Queue(message, MailQueuePriority.Standard);
			}
		}

		private string AddHtmlTags(string htmlMessage)
		{
			const string stylesCustomReset = "<style type=\"text/css\">body, html, p{margin: 0px; padding: 0px;} p:empty {height: 1em;} p.MsoNormal span:empty {height: 1em; display: block;} p.MsoNormal, li.MsoNormal, div.MsoNormal{margin: 0px;} html {cursor: text;} body {padding: 0px; margin: 0px;}</style>";

			// Null input becomes empty, so an empty styled document is still produced.
			if (htmlMessage == null)
				htmlMessage = string.Empty;

			htmlMessage = htmlMessage.StripJavaScript(true);
			htmlMessage = htmlMessage.Replace("\r", "");
			htmlMessage = htmlMessage.Replace("\n", "");

			// The style property is placed inside the div's style attribute, so the body text
			// takes those styles inside the reset CSS.
			return string.Concat($"<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\">{stylesCustomReset}</head><body><div style=\"", propertyRepository.ServiceDesk_HtmlStyle, "\">", htmlMessage, "</div></body></html>");
		}

		/// <summary>
		/// Divides specified list by number
		/// </summary>
		/// <param name="source">List to divide</param>
		/// <param name="number">Number of elements of the divided list</param>
		/// <returns>System.Collections.Generic.List&lt;System.Collections.Generic.List&lt;string&gt;&gt;</returns>
		private List<List<string>> DivideByNumber(List<string> source, int number)
		{
			// An element's index divided by number picks its block: with 400, index 401 falls in
			// block 1. GroupBy keeps first-seen order, so blocks follow source order. A number of
			// 0 throws DivideByZeroException once ToList enumerates.
			return source.Select((x, i) => new { Index = i, Value = x })
				.GroupBy(x => x.Index / number)
				.Select(x => x.Select(v => v.Value).ToList())
				.ToList();
		}

		public string ReplaceMyAsset(string text, string myAsset)
		{
			Log.Trace("{text}, {myAsset}", text, myAsset);

		    // The link target is WebAppUrl plus the person detail path on the asset tab, and
		    // myAsset is the visible link text.
		    var link = $"<a href=\"{propertyRepository.WebAppUrl.Value}/Person/Detail?tab=asset\">{myAsset}</a>";

			// Every occurrence of the placeholder is replaced. Text without it comes back
			// unchanged, and null text throws.
			return text.Replace("[$MyAssetPageUrl$]", link);
		}
	}
}
