/*
 * Picks the localized headline and description for the page shown after a print, based on how the
 * transfer is confirmed and whether a message was sent. A confirm type not listed in the switch
 * leaves Headline null.
 */
using Mimerex.API.AM.Model.Print;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.ViewModels
{
    public class PrintSuccessfulViewModel
    {
        public string Headline { get; set; }

        public string? Description { get; set; }

        public bool ShowWarning { get; set; }

        public PrintSuccessfulViewModel(ObjectsPrintModel.TransferConfirmType transferConfirmType, bool messageSent)
        {
            switch (transferConfirmType)
            {
                case ObjectsPrintModel.TransferConfirmType.Import:
                case ObjectsPrintModel.TransferConfirmType.Export:
                    Headline = Localization.PrintTemplateIsReady;
                    Description = Localization.DocumentInPdfWasDownloaded;
                    break;
                case ObjectsPrintModel.TransferConfirmType.Electronic:
                    // For electronic signing, a failed send gives the not-sent headline, the
                    // missing e-mail description and the warning flag; a successful send gives an
                    // empty description.
                    Headline = messageSent ? Localization.ProtocolWasSuccessfulySendForSigning : Localization.ProtocolCreatedButNotSent;
                    Description = messageSent ? string.Empty : Localization.UserEmailIsMissing;
                    ShowWarning = !messageSent;
                    break;
                case ObjectsPrintModel.TransferConfirmType.PaperSignature:
                    // Description stays null for paper signature, unlike the empty string set in
                    // the electronic success case.
                    Headline = Localization.ProtocolWasSuccessfullySaved;
                    break;
            }
        }
    }
}
