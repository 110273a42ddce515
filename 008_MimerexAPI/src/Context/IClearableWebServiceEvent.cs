/*
 * Extends IWebServiceEvent with renaming a save point and clearing all events of a save point.
 */
namespace Mimerex.API.Context;

internal interface IClearableWebServiceEvent : IWebServiceEvent
{
    void ChangeSavePoint(string savePointNameOld, string savePointNameNew);
    void ClearAllEvents(string savePointName);
}
