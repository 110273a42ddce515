/*
 * Finds where quoted reply text begins in an email's HTML, then either folds everything after that
 * point into a collapsible block or cuts it out. FindReplySeparator picks whichever of three
 * markers comes earliest in the source: the first hr, a div with id appendonsend, or a div whose
 * style has a solid top border. GetNextNodes gathers the content that follows that marker.
 * AddReplyDiv moves those nodes into a Bootstrap collapse section with a toggle link and appends
 * scripts that resize the parent iframe; TryRemoveReplyNodes instead detaches the nodes and
 * returns them.
 */
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Mimerex.WebApp.Resources;
using System.Web;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Infrastructure
{
	public static class ActReplyHtmlHelper
	{
		/// <summary>
		/// The pattern requires "solid" within the same border-top declaration, as in "border-top:
		/// 1pt solid #E1E1E1".
		/// </summary>
		private static readonly Regex outlookDivSeparatorRegex = new Regex("border-top:[^;]*solid[^;]*", RegexOptions.Compiled | RegexOptions.IgnoreCase);

		public static void AddReplyDiv(HtmlDocument document, HtmlNode body, string identity, string bootstrappBundelPath)
		{
			var replySeparatorNode = FindReplySeparator(document);
			if (replySeparatorNode == null)
				return;

			// The nodes are collected before anything is moved, because moving nodes changes the
			// sibling chains that GetNextNodes walks.
			var nodesToBeMoved = GetNextNodes(replySeparatorNode);

			// Div in which we are moving collapsed text
			var replyToNode = document.CreateElement("div");
			replyToNode.Attributes.Add("class", "email-reply");

			// Collapse div - collapsed content
			var targetId = Guid.NewGuid().ToString(); // for collapse div and bootstrap data-target

			//Show reply nbsp;[...]
			var showReplyToSpanNBSP = document.CreateElement("a");
			showReplyToSpanNBSP.Attributes.Add("tabindex", "1");
			showReplyToSpanNBSP.Attributes.Add("data-toggle", "collapse");
			showReplyToSpanNBSP.Attributes.Add("class", "collapse-toggle");
			showReplyToSpanNBSP.Attributes.Add("data-target", "#" + targetId);
			showReplyToSpanNBSP.Attributes.Add("style", "cursor:pointer; text-decoration:none");
			replyToNode.AppendChild(showReplyToSpanNBSP);

			var spanNBSP = document.CreateElement("span");
			spanNBSP.Attributes.Add("class", "txt");
			spanNBSP.InnerHtml = HttpUtility.HtmlEncode(Localization.ShowTheRestOfMessageGT);
			showReplyToSpanNBSP.AppendChild(spanNBSP);

			//Collapse div - collapsed content
			var collapseDiv = document.CreateElement("div");
			collapseDiv.Attributes.Add("id", targetId);
			collapseDiv.Attributes.Add("class", "collapse");

			//Original message separator
			var hrNode = document.CreateElement("hr");
			hrNode.Attributes.Add("id", "origmsg");
			collapseDiv.AppendChild(hrNode);

			//Move nodes
			foreach (var node in nodesToBeMoved)
			{
				// Each node is detached before it is appended so that it leaves its old place; the
				// collected order is kept, which puts the separator's children first, then its
				// later siblings, then the later siblings of its ancestors.
				node.Remove();
				collapseDiv.AppendChild(node);
			}
			replyToNode.AppendChild(collapseDiv);

			// The new block takes the separator's place and the separator itself is dropped; its
			// children were already moved into the collapse div.
			replySeparatorNode.ParentNode.InsertBefore(replyToNode, replySeparatorNode);
			replySeparatorNode.Remove();

			//include collapse script
			var script = document.CreateElement("script");
			script.SetAttributeValue("type", "text/javascript");
			script.SetAttributeValue("src", UrlHelper.Content(bootstrappBundelPath));
			body.AppendChild(script);

			var script2 = document.CreateElement("script");
			script2.SetAttributeValue("type", "text/javascript");
			// The handlers are bound after a 1 ms timeout. On show, the toggle text becomes the
			// hide label followed by character code 60 ('<'); on hide, it returns to the show
			// label. Each event also asks the parent window to resize the iframe for this
			// identity.
			script2.InnerHtml = "setTimeout(function() { $(document).on('shown.bs.collapse', function (e) { window.parent.ResizeIFrameByIdentity('" + identity + "'); $('.collapse-toggle .txt').text('" + Localization.HideTheRestOfMessage + " ' + String.fromCharCode(60));}); "
				+ "$(document).on('hidden.bs.collapse',function(e){window.parent.ResizeIFrameByIdentity('" + identity + "');$('.collapse-toggle .txt').text('" + Localization.ShowTheRestOfMessageGT + "');});},1);";
			body.AppendChild(script2);
		}

		public static HtmlNode FindReplySeparator(HtmlDocument document)
		{
			// Each XPath query searches the whole document and keeps only its first match.
			var hrSeparator = document.DocumentNode.SelectSingleNode("//hr");
			var appendonsendDiv = document.DocumentNode.SelectSingleNode("//div[@id='appendonsend']");
			var outlookofficeDiv = document.DocumentNode
				.SelectNodes("//div[contains(@style, 'border-top:')]")
				?.Where(n => outlookDivSeparatorRegex.IsMatch(n.GetAttributeValue("style", string.Empty)))
				?.FirstOrDefault();

			var allSeparatorCandidates = new List<HtmlNode> { hrSeparator, appendonsendDiv, outlookofficeDiv };
			//get units before target to move
			var replySeparatorNodeCandidates = allSeparatorCandidates
				.Where(n => n != null)
				.OrderBy(n => n.Line)
				.ThenBy(n => n.LinePosition)
				.ToList();

			return replySeparatorNodeCandidates.Count == 0 ? null : replySeparatorNodeCandidates[0];
		}

		/// <summary>
		/// The start node itself is excluded. The walk climbs up to but not including body, and
		/// earlier siblings at every level are left alone; if there is no body ancestor, it climbs
		/// to the document root.
		/// </summary>
		public static List<HtmlNode> GetNextNodes(HtmlNode startNode)
		{
			var nodes = new List<HtmlNode>();

			// get all child nodes
			var child = startNode.FirstChild;
			while (child != null)
			{
				nodes.Add(child);
				child = child.NextSibling;
			}

			// get all next sibling
			var sibling = startNode.NextSibling;
			while (sibling != null)
			{
				nodes.Add(sibling);
				sibling = sibling.NextSibling;
			}

			// get parent and parent next siblings
			var parentNode = startNode.ParentNode;
			while (parentNode != null && parentNode.Name != "body")
			{
				var parentSibling = parentNode.NextSibling;
				while (parentSibling != null)
				{
					nodes.Add(parentSibling);
					parentSibling = parentSibling.NextSibling;
				}
				parentNode = parentNode.ParentNode;
			}
			return nodes;
		}

		public static bool TryRemoveReplyNodes(HtmlDocument document, out List<HtmlNode> replyNodes)
		{
			var replySeparatorNode = FindReplySeparator(document);
			if (replySeparatorNode == null)
			{
				replyNodes = null;
				return false;
			}

			var separator = replySeparatorNode;
			var nextNodes = GetNextNodes(replySeparatorNode);

			// Unlike AddReplyDiv, this includes the separator itself, placed ahead of the
			// following nodes, and removes it together with them.
			replyNodes = [separator, .. nextNodes];

			foreach (var replyNode in replyNodes)
				replyNode.Remove();

			return true;
		}
		/// <summary>
		/// Returns the node to which trailing content should be appended. If the first html element
		/// is missing or not a direct child of the document, the document node is used. A body that
		/// is missing, or that is not a direct child of html, gets a new body appended to html.
		/// </summary>
		public static HtmlNode GetDocumentEnd(HtmlDocument document)
		{
			var htmlNode = document.DocumentNode.Descendants("html").FirstOrDefault();
			if (htmlNode == null || !htmlNode.ParentNode.Equals(document.DocumentNode))
				return document.DocumentNode;

			var body = document.DocumentNode.Descendants("body").FirstOrDefault();
			if (body == null || !body.ParentNode.Equals(htmlNode))
			{
				body = document.CreateElement("body");
				htmlNode.AppendChild(body);
			}
			return body;
		}
	}
}
