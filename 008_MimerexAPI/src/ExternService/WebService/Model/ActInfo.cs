/*
 * Carries one act's kind, creation time, subject, plain and HTML text, addresses, and work and
 * travel figures. The parameterless constructor leaves all eleven properties at their defaults,
 * while the other constructor sets all of them.
 */
using System;

namespace Mimerex.API.ExternService.WebService.Model;

/// <summary>
/// One act of a ticket as the web service lists it.
/// </summary>
public class ActInfo
{
    /// <summary>
    /// Lets callers fill the object through property setters instead.
    /// </summary>
    public ActInfo()
    {
    }

    /// <summary>
    /// Each argument is assigned to its property one-to-one without checks, so null strings pass
    /// straight through.
    /// </summary>
    public ActInfo(int actKind, DateTime created, string subject, string plaintext, string htmltext, string from, string to, string cc, double workHours, double travelHours, double travelKm)
    {
        ActKind = actKind;
        Created = created;
        Subject = subject;
        Plaintext = plaintext;
        Htmltext = htmltext;
        From = from;
        To = to;
        Cc = cc;
        WorkHours = workHours;
        TravelHours = travelHours;
        TravelKm = travelKm;
    }

    public int ActKind { get; set; }
    public DateTime Created { get; set; }
    public string Subject { get; set; }
    public string Plaintext { get; set; }
    public string Htmltext { get; set; }
    public string From { get; set; }
    public string To { get; set; }
    public string Cc { get; set; }
    public double WorkHours { get; set; }
    public double TravelHours { get; set; }
    public double TravelKm { get; set; }
}
