using Dapper.Contrib.Extensions;
using System;
using System.CodeDom.Compiler;

namespace Mimerex.API.Common.Model.Database;

[Table("dbo.CalendarEvent")]
[GeneratedCode("ModelGenerator", "")]
public partial class CalendarEvent
{
    public virtual int CalendarId { get; set; }

    public virtual DateTime End { get; set; }

    public virtual string GraphEventId { get; set; }

    public virtual string GraphSeriesMasterId { get; set; }

    [Dapper.Contrib.Extensions.Key]
    public virtual long Id { get; set; }

    public virtual bool IsAllDay { get; set; }

    public virtual byte ShowAsId { get; set; }

    public virtual DateTime Start { get; set; }
}

public partial class CalendarEvent
{
    public enum ShowAs
    {
        Unknown = 1,
        Free = 2,
        Tentative = 3,
        Busy = 4,
        OutOfOffice = 5,
        WorkingElsewhere = 6,
        ObstinateBusy = 7,
    }
}
