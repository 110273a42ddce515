/*
 * Tallies the outcome of a bulk ticket action and turns it into user messages. Both templates are
 * format strings in which {0} receives the failed or skipped count and {1} the total in Tickets.
 * Callers set Tickets, call AddErrorReason or AddSkipReason once per affected ticket, and then
 * read ErrorMsg and SkippedMsg.
 */
using Mimerex.WebApp.Models.Database;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Mimerex.WebApp.Models
{
    public class CumulativeError
    {
        public string _erorrMsg = string.Empty;
        public string _skipMsg = string.Empty;
        public List<string> ReasonsForError { get; set; }
        public int Tickets { get; set; }
        public int SkippedTickets { get; set; }
        public int ErrorTickets { get; set; }

        public string ErrorMsg
        {
            get
            {
                return string.Format(_erorrMsg, ErrorTickets, Tickets);
            }
            set
            {
                _erorrMsg = value;
            }
        }

        public string SkippedMsg
        {
            get
            {
                return string.IsNullOrEmpty(_skipMsg) ? null : String.Format(_skipMsg, SkippedTickets, Tickets);
            }
            set
            {
                _skipMsg = value;
            }
        }

        public void AddSkipReason(string msg)
        {
            // The template is set only when none exists yet, so the first message wins, while the
            // count grows on every call.
            if (string.IsNullOrEmpty(SkippedMsg))
                SkippedMsg = msg;
            SkippedTickets++;
        }

        public void AddErrorReason(string msg)
        {
            // Each distinct message is stored once but every call is counted: two calls with the
            // same text leave one reason and ErrorTickets at 2.
            if (!ReasonsForError.Contains(msg))
            {
                ReasonsForError.Add(msg);
            }
            ErrorTickets++;
        }

        public CumulativeError(string errorMsg, string skipMsg = null)
        {
            _erorrMsg = errorMsg;
            _skipMsg = skipMsg;
            ReasonsForError = new List<string>();
            ErrorTickets = 0;
            SkippedTickets = 0;
        }
    }
}
