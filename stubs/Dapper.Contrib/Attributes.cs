// A stand-in for the Dapper.Contrib package, written for this project: the mapping attributes
// that the Mimerex classes put on their database models.
using System;

namespace Dapper.Contrib.Extensions
{
    /// <summary>The table a class is stored in (e.g. "dbo.tDay"); without it the class name is used.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName)
        {
            Name = tableName;
        }

        public string Name { get; set; }
    }

    /// <summary>An identity key: not inserted; the value the database gives is set back.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }

    /// <summary>A key the caller sets: inserted as given.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ExplicitKeyAttribute : Attribute
    {
    }

    /// <summary>A column the database fills: neither inserted nor updated.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ComputedAttribute : Attribute
    {
    }

    /// <summary>Write(false): the property is no column and is neither inserted nor updated.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class WriteAttribute : Attribute
    {
        public WriteAttribute(bool write)
        {
            Write = write;
        }

        public bool Write { get; }
    }
}
