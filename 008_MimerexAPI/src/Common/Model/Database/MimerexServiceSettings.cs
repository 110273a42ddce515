using Dapper.Contrib.Extensions;
using System.CodeDom.Compiler;

namespace Mimerex.API.Common.Model.Database;

[Table("dbo.MimerexServiceSettings")]
[GeneratedCode("ModelGenerator", "")]
public partial class MimerexServiceSettings
{
    public virtual bool AutoLoadActive { get; set; }

    public virtual bool AutoloadDeleteOnFail { get; set; }

    public virtual bool AutoLoadDeleteOnSucc { get; set; }

    public virtual string AutoLoadFolder { get; set; }

    public virtual string AutoLoadStorageConString { get; set; }

    public virtual int DetAfterErrorMinutes { get; set; }

    public virtual int DetAfterPcOffMinutes { get; set; }

    [Dapper.Contrib.Extensions.Key]
    public virtual int id { get; set; }

    public virtual bool SchedEvalActive { get; set; }

    public virtual int? SchedEvalDayExc { get; set; }

    public virtual double? SchedEvalTimeFrom { get; set; }

    public virtual double? SchedEvalTimeTo { get; set; }

    public virtual int? SwlibCheckNewLibDays { get; set; }

    public virtual bool SwLibDownloadLib { get; set; }

    public virtual bool SwlibEvalAllDetAfterDownload { get; set; }

    public virtual string SwLibLoadFromPath { get; set; }

    public virtual bool SwLibSearchUnknownSW { get; set; }

    public virtual bool SwlibSendAnon { get; set; }

    public virtual string SwLibSendContactEmail { get; set; }
}
