/*
 * Queues outgoing mail by storing it in the database as raw message bytes. Each Queue overload
 * turns its message type into a byte array, one through Rebex's own Save and the other through
 * reflection on internal System.Net.Mail types. Both then hand the bytes to QueueBinaryMessage,
 * which wraps them in a MailMessage record with zero send attempts and the chosen priority.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service.Interface;
using NLog;
using System;
using System.IO;
using System.Linq;
using System.Reflection;

using NetMailMessage = System.Net.Mail.MailMessage;
using RebexMailMessage = Rebex.Mail.MailMessage;

namespace Mimerex.API.Common.Service.Implementation
{
    internal class MailQueueService : ServiceBase, IMailQueueService
    {
        private readonly IMailRepository mailRepository;

        public MailQueueService(IMailRepository mailRepository)
        {
            this.mailRepository = mailRepository;
        }

        /// <summary>
        /// Serializes through SaveMessageToStream and copies the buffer with ToArray before the
        /// stream is disposed at the end of the using block; priority defaults to Standard.
        /// </summary>
        public void Queue(NetMailMessage message, Email.MailQueuePriority queuePriority = Email.MailQueuePriority.Standard)
        {
            byte[] binaryMessage;
            using (var memoryStream = new MemoryStream())
            {
                SaveMessageToStream(message, memoryStream);
                binaryMessage = memoryStream.ToArray();
            }

            //
            // save message to database
            //
            QueueBinaryMessage(binaryMessage, queuePriority);
        }

        /// <summary>
        /// Same flow as the other overload, but Rebex writes the message itself through Save.
        /// </summary>
        public void Queue(RebexMailMessage message, Email.MailQueuePriority queuePriority = Email.MailQueuePriority.Standard)
        {
            byte[] binaryMessage;
            using (var memoryStream = new MemoryStream())
            {
                message.Save(memoryStream);
                binaryMessage = memoryStream.ToArray();
            }

            //
            // save message to database
            //
            QueueBinaryMessage(binaryMessage, queuePriority);
        }

        private void QueueBinaryMessage(byte[] binaryMessage, Email.MailQueuePriority queuePriority)
        {
            // SendAttempts starts at 0, and the priority enum is stored as its integer value.
            var mailqDB = new MailMessage()
            {
                SendAttempts = 0,
                EmlMail = binaryMessage,
                Priority = (int)queuePriority
            };
            mailRepository.Queue(mailqDB);
        }


        //
        // Standard saving method in .NET Framework 4.x has been removed from Net Mail library in .NET 7.0 version
        //
        private void SaveMessageToStream(NetMailMessage message, Stream stream)
        {
            // Builds an instance of the internal MailWriter type from the assembly that defines
            // SmtpClient, using its non-public constructor that takes a Stream and a bool, and
            // points it at the target stream.
            var smtpAssembly = typeof(System.Net.Mail.SmtpClient).Assembly;
            var mailWriterType = smtpAssembly.GetType("System.Net.Mail.MailWriter");

            var mailWriter = mailWriterType.GetConstructor(
                   System.Reflection.BindingFlags.NonPublic | BindingFlags.Instance,
                   null,
                   new Type[] { typeof(Stream), typeof(bool) },
                   null
               )
               .Invoke(new object[] { stream, true });

            try
            {
                // Invokes the internal MailMessage.Send with the writer and two flags, then the
                // writer's internal Close. If GetType, GetConstructor or GetMethod cannot find the
                // member, it returns null and the chained call throws.
                typeof(NetMailMessage)
                    .GetMethod("Send", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(
                        message,
                        BindingFlags.NonPublic | BindingFlags.Instance,
                        null,
                        new object[] { mailWriter, true, true },
                        null);

                mailWriter
                    .GetType()
                    .GetMethod("Close", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(
                        mailWriter,
                        BindingFlags.NonPublic | BindingFlags.Instance,
                        null,
                        new object[] { },
                        null);
            }
            catch (TargetParameterCountException)
            {
                // Repeats the Send call with the last flag set to false, followed by the same
                // Close.
                typeof(NetMailMessage)
                    .GetMethod("Send", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(
                        message,
                        BindingFlags.NonPublic | BindingFlags.Instance,
                        null,
                        new object[] { mailWriter, true, false },
                        null);

                mailWriter
                    .GetType()
                    .GetMethod("Close", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(
                        mailWriter,
                        BindingFlags.NonPublic | BindingFlags.Instance,
                        null,
                        new object[] { },
                        null);
            }
        }
    }
}
