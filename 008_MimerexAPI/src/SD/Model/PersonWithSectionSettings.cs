/*
 * Pairs a person with section settings; PersonEmail reads through Person, so Person must be
 * non-null first.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model
{
    public class PersonWithSectionSettings
    {
        public tPerson Person { get; set; }
        public vHdSectionPerson Settings { get; set; }

        public string? PersonEmail => Person.PersonEmail;
    }
}
