/*
 * Turns dynamic person records into suggestion rows. GetSuggestions lists the regular solvers
 * first, deduplicated by PersonId, then adds an expand header and the exceptional solvers that are
 * not already regular ones. Each record goes through GetSuggestion, which maps its fields and
 * calls the constructor to build the 24-pixel portrait.
 */
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models;

public class SuggestPersonModel
{
    public int Id { get; set; }

    public string Name { get; set; }

    public string Organization { get; set; }

    /// <summary>
    /// Set only by the constructor.
    /// </summary>
    public string Email { get; private set; }

    public int? TenantId { get; set; }

    public string Section { get; set; }

    public string ClassName { get; set; }

    public SolverAvailabilityBaseInfoModel DbInfo { get; set; }

    public AvailabilityInfoModel Availability { get; set; }

    public PortraitModel Portrait { get; set; }

    public string PortraitHtml => Portrait.GetHtml();

    public string NameWithEmail => new EmailModel(Email, Name).ToString();

    public SuggestionRowType RowType { get; set; } = SuggestionRowType.Result;

    public SuggestPersonModel(int id, string name, string organization, string portraitHash, string email, bool invalidInitials = false, string? azureObjectId = null, bool isEmail = false)
    {
        Name = name;
        Organization = organization;
        Id = id;
        Email = email;
        Portrait = new PortraitModel(name, !string.IsNullOrEmpty(portraitHash), id, PortraitModel.PortraitSizeEnum.Size24, null, null, azureObjectId, true, false, null)
        {
            IsEmail = isEmail
        };
    }

    /// <summary>
    /// Organization becomes empty when DisplayLine2 is null or empty, and the email falls back to
    /// PersonEmail2 when PersonEmail is empty. A null section becomes empty, and null ticket counts
    /// become 0.
    /// </summary>
    public static SuggestPersonModel GetSuggestion(dynamic person, string? section = null)
    {
        SuggestPersonModel model = new SuggestPersonModel(
            person.PersonId,
            person.DisplayLine1,
            string.IsNullOrEmpty(person.DisplayLine2) ? string.Empty : person.DisplayLine2,
            person.PersonPortraitHash,
            string.IsNullOrEmpty(person.PersonEmail) ? person.PersonEmail2 : person.PersonEmail,
            azureObjectId: person.AzureAdObjectId);
        model.Section = section ?? string.Empty;
        model.TenantId = person.AzureAdTenantId;
        model.DbInfo = new SolverAvailabilityBaseInfoModel
        {
            SolverInfo = person.DisplayLine2Base,
            TicketsTotal = person.AssignedTickets ?? 0,
            TicketsOverdue = person.DelayedTickets ?? 0
        };
        return model;
    }

    public static List<SuggestPersonModel> GetSuggestions(IEnumerable<dynamic> solvers, IEnumerable<dynamic> exceptionalSolvers)
    {
        var result = new List<SuggestPersonModel>();
        // Shared by both loops, so a PersonId is added at most once, even when it repeats within
        // one input list.
        var addedIds = new HashSet<int>();

        if (solvers != null)
        {
            foreach (dynamic solver in solvers)
            {
                if (!addedIds.Contains(solver.PersonId))
                {
                    result.Add(GetSuggestion(solver));
                    addedIds.Add(solver.PersonId);
                }
            }
        }

        // Where is lazy, so Any and the foreach below each re-run the filter over solvers. For
        // example, solvers {1,2} and exceptional {2,3} give rows 1, 2, the header, then 3.
        exceptionalSolvers = exceptionalSolvers != null
            ? exceptionalSolvers.Where(ex => solvers == null || solvers.All(s => s.PersonId != ex.PersonId))
            : null;

        if (exceptionalSolvers != null && exceptionalSolvers.Any())
        {
            // The header is added only if an exceptional solver remains after filtering. It has Id
            // 0 and no organization or email, and gets a top border only when regular rows come
            // before it.
            result.Add(new SuggestPersonModel(0, Localization.ExceptionalSolvers, null, null, null)
            {
                RowType = SuggestionRowType.Expand,
                Section = "exceptional",
                ClassName = solvers != null && solvers.Any() ? "add-border-top" : ""
            });

            foreach (dynamic solver in exceptionalSolvers)
            {
                if (!addedIds.Contains(solver.PersonId))
                {
                    result.Add(GetSuggestion(solver, "exceptional"));
                    addedIds.Add(solver.PersonId);
                }
            }
        }

        return result;
    }
}
