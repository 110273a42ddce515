/*
 * Builds a CreateAct from an Outlook message read through Microsoft Graph, and unpacks MIME parts
 * from p7m data with MimeKit. PrepareActAsync fetches the message and its attachment list and
 * keeps either the HTML or the plain body. When both an HTML body and attachments exist, it
 * rewrites the HTML alongside the prepared attachments, then fills in sender, recipients, dates
 * and message id. The act is then passed through mail-header processing, and Graph service or
 * OData errors go to ProcessGraphApiEx. The extraction methods walk multipart trees and collect
 * their leaf MimePart entities.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Services.Addins.Interfaces;
using Microsoft.Graph;
using Microsoft.Graph.Me.Messages.Item.Attachments.Item;
using Microsoft.Graph.Me.Messages.Item.Move;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.SendMail;
using Microsoft.Kiota.Abstractions;
using MimeKit;
using MimeKit.Cryptography;
using NLog;
using Newtonsoft.Json;
using Provider = Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Infrastructure;
using SD = Mimerex.RestApi.Services.SD;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Me.Messages.Item;
using Mimerex.RestApi.Helpers;

namespace Mimerex.RestApi.Services.Addins
{
  internal partial class OutlookAddinService : Provider.BaseService, IOutlookAddinService
  {
    /// <summary>
    /// Turns a stored integer colour into six hex digits with the byte order reversed. For example,
    /// the default 0x00B6730A formats as "B6730A", and its pairs are emitted last to first as
    /// "0A73B6".
    /// </summary>
    private string GetTileColorHexaString(int? tileColor)
    {
      // X6 pads to at least six digits. For values above 0xFFFFFF, only the first six characters
      // are read below.
      var encoded = (tileColor ?? 0x00B6730A).ToString("X6");
      while (encoded.Length < 6) encoded = "0" + encoded;

      var hexaColor = "";
      hexaColor += encoded[4];
      hexaColor += encoded[5];
      hexaColor += encoded[2];
      hexaColor += encoded[3];
      hexaColor += encoded[0];
      hexaColor += encoded[1];

      return hexaColor;
    }

    /// <summary>
    /// An explicit locale id takes precedence over the culture stored for the person.
    /// CultureInfo.GetCultureInfo throws CultureNotFoundException for an unknown id.
    /// </summary>
    private CultureInfo GetPersonCultureInfo(tPerson person, int? preferredLocaleId)
    {
      if (preferredLocaleId.HasValue)
      {
        return CultureInfo.GetCultureInfo(preferredLocaleId.Value);
      }

      return personService.GetPersonCultureInfoOrDefault(person);
    }

    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

    public async Task<CreateAct> PrepareActAsync(string messageId)
    {
      var createAct = new CreateAct();
      try
      {
        var graphClient = await CreateGraphApiClientAsync();

        var graphMessage = await graphClient.Me.Messages[messageId]
          .GetAsync();

        List<Mimerex.RestApi.Models.Common.Attachment> attachments = new();
        string? htmlBodyContent = null;
        string? plainBodyContent = null;

        var graphAttachments = await graphClient.Me.Messages[messageId].Attachments.GetAsync();

        if (graphMessage == null)
          throw new BadRequestException($"Message with ID: {messageId} was not found.");

        // A missing body falls through to the plain branch, which leaves both contents null.
        if (graphMessage.Body?.ContentType == BodyType.Html)
        {
          htmlBodyContent = graphMessage.Body.Content;
        }
        else
        {
          plainBodyContent = graphMessage.Body?.Content;
        }

        // Attachments are only prepared for non-empty HTML bodies, so plain-text messages end with
        // an empty attachment list.
        if (!string.IsNullOrEmpty(htmlBodyContent) && graphAttachments?.Value != null)
        {
          (attachments, htmlBodyContent) = await PrepareGraphAttachmentsAsync(graphAttachments.Value, graphClient, messageId, htmlBodyContent!);
        }


        createAct.Subject = graphMessage.Subject;
        createAct.ContentPlain = plainBodyContent;
        createAct.ContentHtml = htmlBodyContent;
        createAct.FromPerson = PrepareActAuthor(graphMessage.Sender);
        createAct.EmailTo = PrepareGraphRecipients(graphMessage.ToRecipients);
        createAct.EmailCc = PrepareGraphRecipients(graphMessage.CcRecipients);
        createAct.Kind = ActBase.KindEnum.Email;
        createAct.ShowToRequester = false;
        // The Internet message id is truncated before storage and stays null when Graph returns
        // none.
        createAct.ActMessageId = graphMessage.InternetMessageId != null ? TruncateString254(graphMessage.InternetMessageId) : null;
        // The act is dated with the latest of the sent, received and created timestamps.
        createAct.Created = MaxDateTime(graphMessage.SentDateTime, graphMessage.ReceivedDateTime, graphMessage.CreatedDateTime);
        createAct.Attachments = attachments;
        createAct.IgnoreRights = true;

        // When neither To nor Cc yielded any address, the current person's email is used as the
        // recipient.
        if (string.IsNullOrEmpty(createAct.EmailTo) && string.IsNullOrEmpty(createAct.EmailCc))
        {
          createAct.EmailTo = PersonPrincipal.CurrentPerson?.sPersonEmail;
        }

        // Header processing can return a different act instance, which is cast back to CreateAct
        // and replaces the local one.
        createAct = (CreateAct)await ProcessMailHeadersAsync(graphClient, messageId, createAct);
      }
      catch (Exception exc) when (exc is Microsoft.Graph.ServiceException || exc is ODataError)
      {
        ProcessGraphApiEx(exc);
      }

      return createAct;
    }

    /// <summary>
    /// Handles three top-level shapes: plain multipart, signed multipart and PKCS#7 enveloped data.
    /// Any other entity yields an empty list.
    /// </summary>
    public async Task<List<MimeEntity>> ExtractAttachmentsFromP7mAsync(byte[] p7mData)
    {
      List<MimeEntity> attachments = new List<MimeEntity>();

      using MemoryStream stream = new MemoryStream(p7mData);
      MimeParser parser = new MimeParser(stream, MimeFormat.Default);

      var mimeEntity = await parser.ParseEntityAsync();

      if (mimeEntity is Multipart multipart)
      {
        foreach (var part in multipart)
        {
          if (part is MimePart mimePart)
          {
            attachments.Add(mimePart);
          }
          else if (part is Multipart nestedMultipart)
          {
            // Nested multiparts are flattened recursively, so their leaves follow in document
            // order.
            attachments.AddRange(ExtractAttachmentsFromMultipart(nestedMultipart));
          }
        }
      }
      else if (mimeEntity is MultipartSigned multipartSigned)
      {
        TemporarySecureMimeContext ctx = new TemporarySecureMimeContext();

        var result = await multipartSigned.VerifyAsync(ctx);
        foreach (var signature in result)
        {
          if (signature is MimePart mimePart)
          {
            attachments.Add(mimePart);
          }
          else if (signature is Multipart multipats)
          {
            foreach (var part in multipats)
            {
              if (part is MimePart mimePart2)
              {
                attachments.Add(mimePart2);
              }
            }
          }
        }
      }
      else if (mimeEntity is ApplicationPkcs7Mime applicationPkcs7Mime)
      {
        // Only direct MimePart children of a decrypted multipart are collected. A decrypted single
        // part adds nothing.
        var decrypted = await applicationPkcs7Mime.DecryptAsync();

        if (decrypted is Multipart multipart1)
        {
          foreach (var part in multipart1)
          {
            if (part is MimePart mimePart)
            {
              attachments.Add(mimePart);
            }
          }
        }
      }

      return attachments;
    }

    /// <summary>
    /// Depth-first walk that collects every leaf MimePart in document order and skips entities that
    /// are neither MimePart nor Multipart.
    /// </summary>
    private List<MimeEntity> ExtractAttachmentsFromMultipart(Multipart multipart)
    {
      List<MimeEntity> attachments = new List<MimeEntity>();

      foreach (var part in multipart)
      {
        if (part is MimePart mimePart)
        {
          attachments.Add(mimePart);
        }
        else if (part is Multipart nestedMultipart)
        {
          attachments.AddRange(ExtractAttachmentsFromMultipart(nestedMultipart));
        }
      }

      return attachments;
    }
  }
}
