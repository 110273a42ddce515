/*
 * Holds the display values of a ticket tile. Solver and Requester combine a stored name with an
 * optional account, each with a different fallback.
 */
namespace Mimerex.WebApp.Models
{
  public class TicketsTilePropertyValuesModel
  {
    public TicketsTilePropertyValuesModel()
    {
    }

    private string _solver = string.Empty;
    private string _requester = string.Empty;

    public string SolverAccount { get; set; }

    public string RequesterAccount { get; set; }

    public string RequestTag { get; set; }

    public string Solver
    {
      get
      {
        // An empty name shows "-". A name with an account reads "name, account". A name without an
        // account is returned alone.
        if (!string.IsNullOrEmpty(this._solver))
        {
          if (!string.IsNullOrEmpty(this.SolverAccount))
            return this._solver + ", " + this.SolverAccount;
          return this._solver;
        }
        return "-";
      }
      set => this._solver = value;
    }

    public string Requester
    {
      get
      {
        // Unlike Solver, a missing requester name yields null, and the account is appended only
        // when a name exists.
        if (!string.IsNullOrEmpty(this._requester))
        {
          if (!string.IsNullOrEmpty(this.RequesterAccount))
            return this._requester + ", " + this.RequesterAccount;
          return this._requester;
        }
        return null;
      }
      set => this._requester = value;
    }

    /// <summary>
    /// The raw requester name, without the account suffix or a null fallback.
    /// </summary>
    public string RequesterWithNoAccount => this._requester;

    public string State { get; set; }

    public string SectionName { get; set; }

    public string RequesterPortraitHash { get; set; }
  }
}
