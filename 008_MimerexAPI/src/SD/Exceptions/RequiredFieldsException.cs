/*
 * A ValidationException that carries a set of StateRequiredColumnModel entries and can build a
 * readable list of their sColumn names.
 */
using Mimerex.API.SD.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.SD.Exceptions
{
    public class RequiredFieldsException : ValidationException
    {
        public IEnumerable<StateRequiredColumnModel> Fields { get; private set; }

        /// <summary>
        /// This hides Exception.Message. Read through this type, it returns only the text given to
        /// the fields constructor and is null after any other constructor. Text passed to the other
        /// constructors is seen only through a base-typed reference.
        /// </summary>
        public string Message { get; private set; }

        public RequiredFieldsException()
        {
        }

        public RequiredFieldsException(string message) : base(message)
        {
        }

        public RequiredFieldsException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// This chains to the parameterless ValidationException constructor, so Field stays null
        /// and the base message is the default one. The fields sequence is stored as given and is
        /// not copied.
        /// </summary>
        public RequiredFieldsException(IEnumerable<StateRequiredColumnModel> fields, string? messageText = null)
        {
            Fields = fields;
            this.Message = messageText;
        }

        /// <summary>
        /// The result is empty for null or no fields. For example, two fields with sColumn "Name"
        /// and "Date" give "Missing required fields: Name, Date".
        /// </summary>
        public string GetMessageWithRequiredFields()
        {
            if (Fields == null || !Fields.Any())
            {
                return string.Empty;
            }

            return "Missing required fields: " + string.Join(", ", Fields.Select(f => f.sColumn));
        }
    }
}
