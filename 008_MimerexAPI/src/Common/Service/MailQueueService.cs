/*
 * Puts outgoing e-mails into a persistent queue. A System.Net.Mail or Rebex message is serialized
 * in memory to raw EML bytes. QueueBinaryMessage then wraps those bytes in a database MailMessage
 * record, which the mail repository stores. Each record starts with zero send attempts and the
 * caller's priority, which is Standard by default.
 */
using static Mimerex.API.Common.Email;
using System;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;

namespace Mimerex.API.Common.Service;

internal class MailQueueService : ServiceBase, IMailQueueService
{
    private readonly IMailRepository mailRepository;

    public MailQueueService(
        IMailRepository mailRepository)
    {
        this.mailRepository = mailRepository;
    }

    public void Queue(System.Net.Mail.MailMessage message, MailQueuePriority queuePriority = MailQueuePriority.Standard)
    {
        using (var stream = new MemoryStream())
        {
            // System.Net.Mail.MailMessage has no public save method, so the message is written
            // through reflection. Writing must finish before ToArray copies the stream's bytes.
            SaveMessageToStream(message, stream);

            var binaryMessage = stream.ToArray();
            this.QueueBinaryMessage(binaryMessage, queuePriority);
        }
    }

    public void Queue(Rebex.Mail.MailMessage message, MailQueuePriority queuePriority = MailQueuePriority.Standard)
    {
        byte[] binaryMessage;

        using (MemoryStream ms = new MemoryStream())
        {
            // A Rebex message saves itself, so no reflection is needed here.
            message.Save(ms);
            binaryMessage = ms.ToArray();
        }

        this.QueueBinaryMessage(binaryMessage, queuePriority);
    }

    private void QueueBinaryMessage(byte[] binaryMessage, MailQueuePriority queuePriority)
    {
        // Priority is stored as the enum's integer value.
        var mailMessage = new Model.Database.MailMessage
        {
            SendAttempts = 0,
            EmlMail = binaryMessage,
            Priority = (int)queuePriority
        };

        this.mailRepository.Queue(mailMessage);
    }

    private void SaveMessageToStream(System.Net.Mail.MailMessage message, Stream stream)
    {
        // https://stackoverflow.com/questions/854673/how-to-retrieve-an-email-as-eml-in-memory

        var smtpClientAssemble = typeof(SmtpClient).Assembly;
        // MailWriter and its (Stream, bool) constructor are not public in the System.Net.Mail
        // assembly. That is why the type is looked up by name and the constructor with NonPublic
        // binding flags.
        var mailWriterType = smtpClientAssemble.GetType("System.Net.Mail.MailWriter");
        var mailWriterConstructor = mailWriterType.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(Stream), typeof(bool) }, null);
        var mailWriter = mailWriterConstructor.Invoke(new object[] { stream, true });

        var flags = BindingFlags.Instance | BindingFlags.NonPublic;
        try
        {
            var sendMethod = typeof(System.Net.Mail.MailMessage).GetMethod("Send", flags);
            // The non-public Send writes the message into the writer. Close runs afterwards so the
            // writer finishes its output into the stream before the caller reads it.
            sendMethod.Invoke(message, flags, null, new object[] { mailWriter, true, true }, null);

            var closeMethod = mailWriter.GetType().GetMethod("Close", flags);
            closeMethod.Invoke(mailWriter, flags, null, new object[0], null);
        }
        catch (TargetParameterCountException)
        {
            // If the first Send call throws TargetParameterCountException, Send is invoked again
            // with the last argument set to false, and then the writer is closed the same way.
            var sendMethod = typeof(System.Net.Mail.MailMessage).GetMethod("Send", flags);
            sendMethod.Invoke(message, flags, null, new object[] { mailWriter, true, false }, null);

            var closeMethod = mailWriter.GetType().GetMethod("Close", flags);
            closeMethod.Invoke(mailWriter, flags, null, new object[0], null);
        }
    }
}
