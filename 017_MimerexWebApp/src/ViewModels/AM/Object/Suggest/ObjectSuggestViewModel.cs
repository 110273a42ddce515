/*
 * Suggestion entry for an object that adds a `Path` string to the fields of `SuggestDictModel`.
 */
using static Mimerex.WebApp.Models.Database.tblDict;

namespace Mimerex.WebApp.ViewModels.AM.Object.Suggest;

public class  ObjectSuggestViewModel : SuggestDictModel
{
    public string Path { get; set; }

    public ObjectSuggestViewModel()
    {
    }
}
