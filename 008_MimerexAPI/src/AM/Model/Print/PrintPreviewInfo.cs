/*
 * Two plain settable classes: one holds a document number, text and issued date; the other an
 * object's ID, name, location and personal number.
 */
using System;

namespace Mimerex.API.AM.Model.Print
{
    public class PrintPreviewXmlInfo
    {
        public string DocumentNumber { get; set; }
        public string Text { get; set; }
        public DateTime IssuedDate { get; set; }
    }

    public class PrintTemplateTransferObject
    {
        public int ObjectId { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public string PersonalNumber { get; set; }
    }
}
