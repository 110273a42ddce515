/*
 * Declares attendance and break operations keyed by person id, plus two queries that take no
 * person: the break reasons and whether breaks are enabled.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.SD.Interfaces;

public interface IAttendanceService
{
    bool IsBreakOn(int personId);
    IEnumerable<string> GetBreakReasons();
    bool IsAttendanceOn(int personId);
    void StopBreak(int personId);
    void FinishCurrentIntervalAndStartNew(int personId, string note);
    bool AreBreaksEnabled();
    bool ShowStartBreak(int personId);
}
