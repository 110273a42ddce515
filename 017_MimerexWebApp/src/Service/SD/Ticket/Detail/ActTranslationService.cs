/*
 * Translates ticket-act HTML into a target language and reports the outcome as a success, too-long
 * or failed result. The whole content is sent first. If the translation service rejects it as too
 * long, the reply nodes are removed with ActReplyHtmlHelper and only the remaining HTML is
 * translated. Those reply nodes are then re-attached, untranslated, at the end of the translated
 * document.
 */
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.SD.Act;
using Mimerex.WebApp.Service.SD.Ticket.Detail.Interfaces;
using HtmlAgilityPack;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.SD.Ticket.Detail
{
	public class ActTranslationService : IActTranslationService
	{
		private readonly ITranslationsService translationsService;

		public ActTranslationService(ITranslationsService translationsService)
		{
			this.translationsService = translationsService;
		}

		public ActTranslationResult TranslateHtml(string content, string targetLanguage)
		{
			try
			{
				var translated = translationsService.Translate([content], targetLanguage);
				return ActTranslationResult.Success(translated[0]);
			}
			catch (TranslationRequestLenghtExceeded)
			{
				// Only a length rejection gets a second try with the reply nodes removed; any
				// other exception goes straight to Failed.
				return TranslateTooLongContent(content, targetLanguage);
			}
			catch
			{
				return ActTranslationResult.Failed();
			}
		}

		private ActTranslationResult TranslateTooLongContent(string content, string targetLanguage)
		{
			try
			{
				// Nested-tag fixing is turned off so the parser does not restructure the markup
				// before it is re-serialised and sent for translation.
				var htmlDoc = new HtmlDocument { OptionFixNestedTags = false };
				htmlDoc.LoadHtml(content);

				// If no reply nodes can be removed, there is nothing smaller to send, so the
				// result is TooLong without a second request.
				if (!ActReplyHtmlHelper.TryRemoveReplyNodes(htmlDoc, out List<HtmlNode> replyNodes))
				{
					return ActTranslationResult.TooLong();
				}

				var translated = translationsService.Translate([htmlDoc.DocumentNode.OuterHtml], targetLanguage);

				var translatedDoc = new HtmlDocument { OptionFixNestedTags = false };
				translatedDoc.LoadHtml(translated[0]);
				var documentEnd = ActReplyHtmlHelper.GetDocumentEnd(translatedDoc);
				foreach (var replyNode in replyNodes)
				{
					// Reply nodes come from the original document and are appended in their list
					// order, so quoted replies stay in their source language.
					documentEnd.AppendChild(replyNode);
				}

				return ActTranslationResult.Success(translatedDoc.DocumentNode.OuterHtml);
			}
			catch (TranslationRequestLenghtExceeded)
			{
				// The content was still too long even without the replies.
				return ActTranslationResult.TooLong();
			}
			catch
			{
				return ActTranslationResult.Failed();
			}
		}
	}
}
