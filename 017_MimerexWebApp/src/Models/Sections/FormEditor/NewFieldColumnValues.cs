/*
 * Gives column-value edit items identity equality. Two instances count as equal when their value
 * id and column id match, and the hash code is built from the same two fields, so the two stay
 * consistent in dictionaries and sets.
 */
using System.Diagnostics;
using Mimerex.WebApp.Models.CustomItems;

namespace Mimerex.WebApp.Models.Sections.FormEditor;

[DebuggerDisplay("id: {iColumnValueId}, columnId: {liColumnId}, value: {mColumnValue}, order: {nOrder}")]
public class NewFieldColumnValues : EditColumnValueModel
{
    public NewFieldColumnValues() : base() { }

    /// <summary>
    /// Other inherited fields, such as the value text or order, are ignored, so two items that
    /// differ only in those collapse to one in Distinct, Contains or a HashSet.
    /// </summary>
    public override bool Equals(object obj)
    {
        if (null == obj || !(obj is NewFieldColumnValues)) return false;
        var x = obj as NewFieldColumnValues;

        if (!this.iColumnValueId.Equals(x.iColumnValueId)) return false;
        if (!this.liColumnId.Equals(x.liColumnId)) return false;

        return true;
    }

    public override int GetHashCode()
    {
        // Seed 13, then times 7 plus each field's hash, using exactly the fields that Equals
        // compares.
        var hash = 13;
        hash = (hash * 7) + this.liColumnId.GetHashCode();
        hash = (hash * 7) + this.iColumnValueId.GetHashCode();
        return hash;
    }
}
