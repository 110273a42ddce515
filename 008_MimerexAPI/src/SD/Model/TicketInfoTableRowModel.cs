/*
 * Builds label and value rows describing a ticket, and extracts a ticket id from text using a
 * prefix and suffix tag. GetTicketInfoTableRows reads fourteen fields from a TicketDetailsModel in
 * a fixed order, each paired with a localized label. GetIdFromText finds the first positive digit
 * run placed between Prefix and Suffix.
 */
using Mimerex.API.Resources;
using System.Collections.Generic;

namespace Mimerex.API.SD.Model
{
    public class TicketInfoTableRowModel
    {
        public string Label { get; set; }
        public string Value { get; set; }

        public TicketInfoTableRowModel(string label, string value)
        {
            Label = label;
            Value = value;
        }

        /// <summary>
        /// Rows come out in list order; dates become text through ToString, so their format follows
        /// the current culture, and a nullable date with no value gives an empty string.
        /// </summary>
        public static List<TicketInfoTableRowModel> GetTicketInfoTableRows(TicketDetailsModel ticketDetail)
        {
            return new List<TicketInfoTableRowModel>
            {
                new TicketInfoTableRowModel(Localization.RequestNumber, ticketDetail.sHdTicketMessageTag),
                new TicketInfoTableRowModel(Localization.Subject, ticketDetail.sHdTicket),
                new TicketInfoTableRowModel(Localization.Deadline, ticketDetail.dHdTicketDeadline.ToString()),
                new TicketInfoTableRowModel(Localization.Solver, ticketDetail.sHdTicketSolverPerson),
                new TicketInfoTableRowModel(Localization.Requestor, ticketDetail.sHdTicketUser),
                new TicketInfoTableRowModel(Localization.Account, ticketDetail.sUserAccount),
                new TicketInfoTableRowModel(Localization.Email, ticketDetail.sHdTicketUserEmail),
                new TicketInfoTableRowModel(Localization.Phone, ticketDetail.sHdTicketUserPhone),
                new TicketInfoTableRowModel(Localization.Mobile, ticketDetail.sHdTicketUserMobile),
                new TicketInfoTableRowModel(Localization.Service, ticketDetail.sHdSection),
                new TicketInfoTableRowModel(Localization.SLA, ticketDetail.sHdTicketSla),
                new TicketInfoTableRowModel(Localization.Priority, ticketDetail.Priority),
                new TicketInfoTableRowModel(Localization.Created, ticketDetail.dHdTicket.ToString()),
                new TicketInfoTableRowModel(Localization.DeviceNumber, ticketDetail.sHdTicketDeviceCode)
            };
        }
    }

    public class TicketMessageTag
    {
        public string Prefix { get; set; }
        public string Suffix { get; set; }

        public TicketMessageTag() { }

        public TicketMessageTag(string prefix, string suffix)
        {
            Prefix = prefix;
            Suffix = suffix;
        }

        /// <summary>
        /// Returns null when text, Prefix or Suffix is null; an empty Prefix switches to a scan
        /// that relies on Suffix alone.
        /// </summary>
        public int? GetIdFromText(string text)
        {

            if (text == null || Prefix == null || Suffix == null)
                return null;

            if (Prefix != "")
            {
                var start = 0;
                // Tries every occurrence of Prefix from left to right. With Prefix "[#" and Suffix
                // "]", in "re [#12] x" the digits 12 follow the prefix and "]" follows them, so 12
                // is returned.
                while ((start = text.IndexOf(Prefix, start)) >= 0)
                {
                    var idStart = start + Prefix.Length;

                    var idEnd = idStart;
                    while (idEnd < text.Length && char.IsDigit(text[idEnd]))
                    {
                        idEnd++;
                    }

                    // A candidate is rejected when no digits follow the prefix, the digits
                    // overflow int, the value is 0, or the rest does not begin with Suffix; an
                    // empty Suffix accepts any following text.
                    if (idEnd != idStart && int.TryParse(text.Substring(idStart, idEnd - idStart), out var id)
                        && id != 0 && text.Substring(idEnd).StartsWith(Suffix))
                    {
                        return id;
                    }

                    start++;
                }

                return null;
            }

            // With no Prefix every start position is tried; in "ab123]" with Suffix "]" the run
            // 123 is tested first and returned.
            for (var start = 0; start < text.Length; start++)
            {
                var end = start;
                while (end < text.Length && char.IsDigit(text[end]))
                {
                    end++;
                }

                if (end != start)
                {
                    // Returns null at once when a digit run ends too close to the end of text for
                    // Suffix to fit.
                    if (end + Suffix.Length > text.Length)
                        return null;
                    if (text.Substring(end, Suffix.Length) == Suffix)
                    {
                        // On overflow the scan jumps to the run's end, and the loop's increment
                        // then steps past it.
                        if (!int.TryParse(text.Substring(start, end - start), out var id))
                        {
                            start = end;
                            continue;
                        }

                        // A zero value is skipped and scanning goes on at the next position.
                        if (id > 0)
                            return id;
                    }
                }
            }

            return null;
        }
    }
}
