/*
 * Works out a setup section's status from one JSON setting, DbProperty.InitialSetup_Status, whose
 * Sections map is keyed by section enum name. Subclasses fix SectionId and usually compute
 * Available, and several widen Completed with their own checks.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Shared.Enums;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Admin.InitialSetup;

public class InitialSetupStatusPayload
{
    [JsonProperty]
    public Dictionary<string, InitialSetupStatus> Sections { get; set; } = new();
}

public class InitialSetupSectionBaseModel
{
    public virtual InitialSetupSection SectionId { get; set; }

    public virtual bool Completed => this.Status == InitialSetupStatus.Completed;

    public virtual bool Available { get; set; }

    public InitialSetupStatus Status
    {
        get
        {
            if (!this.Available)
                return InitialSetupStatus.Unavailable;

            string? InitialSetupStatusJson = DbProperty.InitialSetup_Status;
            if (string.IsNullOrWhiteSpace(InitialSetupStatusJson))
                return InitialSetupStatus.Todo;

            try
            {
                var payload = JsonConvert.DeserializeObject<InitialSetupStatusPayload>(InitialSetupStatusJson);

                // The key is SectionId.ToString(), so {"Sections":{"Reporting":...}} is matched by
                // ReportingModel.
                if (payload?.Sections is not null
                    && payload.Sections.TryGetValue(SectionId.ToString(), out var status)
                    && Enum.IsDefined(typeof(InitialSetupStatus), status))
                {
                    return status;
                }
            }
            catch
            {
                // ignore
            }

            return InitialSetupStatus.Todo;
        }
    }
}
