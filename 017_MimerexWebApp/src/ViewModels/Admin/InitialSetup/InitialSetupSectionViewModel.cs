/*
 * Base for each initial-setup section: subclasses supply identity, title, texts and estimated
 * time, while this class holds the section's model and a JSON status string and derives Status
 * from them. Status is parsed from the JSON on every read, IsCompleted and Completed() build on
 * it, and Path names the partial view for the section.
 */
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Shared.Enums;
using Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections;
using Mimerex.WebApp.Resources;
using Newtonsoft.Json;

namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup;

public abstract class InitialSetupSectionViewModel
{
    protected InitialSetupSectionViewModel(
        InitialSetupSectionBaseModel model,
        string statusJson)
    {
        _model = model;
        _json = statusJson;
        Available = _model.Available;
        AdditionalSettingsLinks = Array.Empty<InitialSetupLinksViewModel>();
    }



    public abstract InitialSetupSection Id { get; }
    public abstract string Title { get; }
    public abstract uint EstimatedTime { get; }
    public abstract string Documentation { get; }
    public abstract string Description { get; }
    public virtual uint Order => (uint)Id;
    public bool Available { get; private set; }
    public virtual IReadOnlyList<InitialSetupLinksViewModel> AdditionalSettingsLinks { get;}

    public InitialSetupStatus Status
    {
        get
        {
            // An unavailable section reports Unavailable whatever the JSON says, and IsCompleted
            // then counts it as done.
            if (!Available)
            {
                return InitialSetupStatus.Unavailable;
            }

            if (string.IsNullOrWhiteSpace(_json))
            {
                return InitialSetupStatus.Todo;
            }

            try
            {
                var payload = JsonConvert.DeserializeObject<InitialSetupStatusPayload>(_json);

                if (payload?.Sections != null &&
                    payload.Sections.TryGetValue(Id.ToString(), out var st) &&
                    Enum.IsDefined(typeof(InitialSetupStatus), st))
                {
                    return st;
                }
            }
            catch
            {
            }

            return InitialSetupStatus.Todo;
        }
    }
    public bool IsCompleted => Status != InitialSetupStatus.Todo;

    public string Path => $"~/Views/Admin/InitialSetup/Sections/_{Id}.cshtml";

    public virtual bool Completed()
    {
        return Status == InitialSetupStatus.Completed ||
               _model.Completed;
    }

    private readonly InitialSetupSectionBaseModel _model;
    private readonly string _json;
}
