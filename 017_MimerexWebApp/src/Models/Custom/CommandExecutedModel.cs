/*
 * Turns the outcome of a custom command into display data: a message, a header, a completion text,
 * a follow-up URL and the entity it acted on. The result-taking constructor copies the result and
 * derives the header and completion texts from its message type through two switch helpers. The
 * parameterless constructor presets failure texts instead. GetEntityControllerName maps Entity,
 * which callers set after construction, to a controller name.
 */
using Mimerex.API.Common.Model.CustomApps;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.WebApp.Resources;
using System;

namespace Mimerex.WebApp.Models.Custom
{
    public class CommandExecutedModel
    {
        public string Message { get; set; }

        public string HeaderText { get; set; }

        public string CompletedMessage { get; set; }

        public string NavigateToUrl { get; set; }

        public MessageType MessageType { get; set; }

        public Entity Entity { get; set; }

        /// <summary>
        /// Without a result the model reads as a failed command, while Message and NavigateToUrl
        /// stay null.
        /// </summary>
        public CommandExecutedModel()
        {
            HeaderText = Localization.Error;
            CompletedMessage = Localization.CustomCommandFail;
        }

        public CommandExecutedModel(CommandResult commandResult)
        {
            // Null or empty messages are copied unchanged, so the string extensions only ever run
            // on actual text; commandResult itself must not be null.
            if (String.IsNullOrEmpty(commandResult.Message))
            {
                Message = commandResult.Message;
            }
            else
            {
                Message = commandResult.Message.StripJavaScript(true).ReplaceNewLinesWithBr();
            }
            MessageType = commandResult.MessageType;
            HeaderText = GetHeaderText(commandResult.MessageType);
            CompletedMessage = GetCompletedMessage(commandResult.MessageType);
            NavigateToUrl = commandResult.NavigateToUrl;
        }

        /// <summary>
        /// Warning and None yield null, so only Information and Error results carry a completion
        /// text.
        /// </summary>
        string GetCompletedMessage(MessageType messageType)
        {
            switch (messageType)
            {
                case MessageType.Information:
                    return Localization.CustomCommandComplete;
                case MessageType.Error:
                    return Localization.CustomCommandFail;
                case MessageType.None:
                case MessageType.Warning:
                default:
                    return null;
            }
        }

        string GetHeaderText(MessageType messageType)
        {
            switch (messageType)
            {
                case MessageType.Information:
                    return Localization.Information;
                case MessageType.Warning:
                    return Localization.Warning;
                case MessageType.Error:
                    return Localization.Error;
                case MessageType.None:
                default:
                    return null;
            }
        }

        /// <summary>
        /// Ticket maps to "Request" rather than its own name, and any other entity gives null.
        /// </summary>
        internal string GetEntityControllerName()
        {
            switch (Entity)
            {
                case Entity.Object:
                    return "Object";
                case Entity.Ticket:
                    return "Request";
                default:
                    return null;
            }
        }
    }
}
