using Dapper.Contrib.Extensions;
using System;
using System.CodeDom.Compiler;

namespace Mimerex.API.Common.Model.Database;

[Table("Apps.App")]
[GeneratedCode("ModelGenerator", "")]
public partial class App
{
    public virtual string AdvancedSettings { get; set; }

    public virtual string Description { get; set; }

    [Dapper.Contrib.Extensions.Key]
    public virtual int id { get; set; }

    public virtual bool IsEnabled { get; set; }

    public virtual string Name { get; set; }

    public virtual Guid? UniqueId { get; set; }

    public virtual int Version { get; set; }
}
