/*
 * Collects the messages of several exceptions into one text, one message per line, so a batch
 * operation can carry on and report all failures at the end.
 */
using System;
using System.Text;

namespace Mimerex.API.Utils
{
    /// <summary>
    /// Slouží pro sbírání chybových hlášek při zpracování více objektů (např. hromadné smazání)
    /// </summary>
    class ExceptionLog : IExceptionLog
    {
        private readonly StringBuilder log = new StringBuilder();

        #region IExceptionLog Members

        public void AppendException(Exception exception)
        {
            log.AppendLine(exception.Message);
        }

        public bool IsEmpty()
        {
            // Even an empty message appends a line break, so any appended exception makes the log
            // non-empty.
            return log.Length == 0;
        }

        public void Clear()
        {
            log.Clear();
        }

        #endregion

        #region Object Override

        public override string ToString()
        {
            return log.ToString();
        }

        #endregion
    }
}
