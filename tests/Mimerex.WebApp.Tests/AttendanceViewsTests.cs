/*
 * Tests the attendance controller against a fresh ViewRendering database. Forms are rendered to
 * check their action and hidden fields, then the POST actions are called directly with filled
 * models. Stored rows are counted with SQL before the report, overview or edit view is rendered
 * again. Each test disposes its own site, so no rows carry over. Several tests seed a colleague's
 * rows in SQL, then check that delete and remove actions touch only the signed-in person's rows
 * and are marked as anti-forgery POSTs.
 */
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The attendance screens, rendered behind the licence check through ViewRendering on a fresh
/// database: work, days off and overtime corrections recorded through the forms' actions are stored
/// and show in the month report.
/// </summary>
public class AttendanceViewsTests
{
    // November 2026: the 2nd to the 4th are a Monday to a Wednesday.
    const int Year = 2026, Month = 11;

    [Fact]
    public async Task PostedWork_IsStoredAndShownInTheMonthReport_BesideTheColleaguesTab()
    {
        using var site = new ViewRendering();
        // the month report is for administrators (and team managers)
        int administrators = Convert.ToInt32(site.Scalar("SELECT iRoleId FROM dbo.tRole WHERE RoleBehaviorId = 3"));
        // Services is read only so that its getter runs before the static call below; the value
        // itself is discarded.
        _ = site.Services;
        // Puts the signed-in person in the administrators' role so the month report can be
        // rendered for them. The member id is passed as text.
        tRole.AddMembersToGroup(administrators, null, site.PersonId.ToString());

        var form = await site.RenderAsync<AttendanceController>(c => c.InsertWork(site.PersonId, 3, Month, Year, null));
        Assert.Contains("action=\"/Attendance/InsertWork\"", form);
        Assert.Contains($"name=\"iPersonId\" type=\"hidden\" value=\"{site.PersonId}\"", form);

        // the form posts both intervals' fields; the second one left empty
        var result = site.Controller<AttendanceController>().InsertWork(new AttendanceInsertWorkModel
        {
            iPersonId = site.PersonId,
            StartInterval = new CustomDateTimeModel(new DateTime(Year, Month, 3, 8, 0, 0, DateTimeKind.Utc)),
            EndInterval = new CustomDateTimeModel(new DateTime(Year, Month, 3, 17, 0, 0, DateTimeKind.Utc)),
            StartInterval2 = new CustomDateTimeModel(),
            EndInterval2 = new CustomDateTimeModel(),
            notes = "Server room move",
        });

        // From 8:00 to 17:00 is 540 minutes. DATEDIFF in minutes checks that the whole interval
        // was stored with its note, and that the empty second interval added no row that also
        // matches.
        Assert.IsType<JsonResult>(result);
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tWorkTime WHERE liPersonId = @person AND DATEDIFF(MINUTE, dStart, dStop) = 540 AND mNotes = N'Server room move'", ("@person", site.PersonId))));
        var report = await site.RenderAsync<AttendanceController>(c => c.Index(site.PersonId, Month, Year, "monthreport"));
        // The report shows the 540 minutes as 09:00, with the decimal hours 9.00 beside it.
        Assert.Contains("09:00 (9.00)", report);
        Assert.Contains($"value=\"{site.PersonId}\"", report);

        // The same Index action with the colleagues tab renders a grid instead of the report.
        var colleagues = await site.RenderAsync<AttendanceController>(c => c.Index(site.PersonId, Month, Year, "colleagues"));
        Assert.Contains("Colleagues", colleagues);
        Assert.Contains("class=\"alvaogrid\"", colleagues);
    }

    [Fact]
    public async Task PostedTimeOff_IsCountedInTheMonthOverview()
    {
        using var site = new ViewRendering();

        var form = await site.RenderAsync<AttendanceController>(c => c.InsertTimeOff(site.PersonId, 2, Month, Year));
        Assert.Contains("action=\"/Attendance/InsertTimeOff\"", form);
        // The rendered select preselects kind 2, the same kind the model below submits.
        Assert.Contains("<option selected=\"selected\" value=\"2\">Vacation</option>", form);

        var result = site.Controller<AttendanceController>().InsertTimeOff(new AttendanceInsertTimeOffModel
        {
            iPersonId = site.PersonId,
            timeOffKindId = 2,
            startInterval = new CustomDateTimeModel(new DateTime(Year, Month, 2, 9, 0, 0, DateTimeKind.Utc)),
            endInterval = new CustomDateTimeModel(new DateTime(Year, Month, 4, 9, 0, 0, DateTimeKind.Utc)),
            notes = "Mountains",
        });

        Assert.IsType<JsonResult>(result);
        // The span from the 2nd 09:00 to the 4th 09:00 is stored as one row per day: three rows,
        // Monday to Wednesday.
        Assert.Equal(3, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tTimeOff WHERE liPersonId = @person AND liTimeOffKindId = 2", ("@person", site.PersonId))));
        var overview = await site.RenderAsync<AttendanceController>(c => c.Overview(site.PersonId, Month, Year));
        // The overview lists the 3 days in a description list. [.,] accepts either decimal
        // separator, since the formatting follows the culture.
        Assert.Matches(@"<dt>[^<]*</dt>\s*<dd>3[.,]0</dd>", overview);
    }

    [Fact]
    public async Task PostedOvertimeCorrection_IsStoredAndShownInItsEditForm()
    {
        using var site = new ViewRendering();

        var form = await site.RenderAsync<AttendanceController>(c => c.AddOvertimeDisposal(site.PersonId));
        Assert.Contains("action=\"/Attendance/AddOvertimeDisposal\"", form);

        var result = site.Controller<AttendanceController>().AddOvertimeDisposal(new AttendanceOvertimeDispose
        {
            PersonId = site.PersonId,
            Hours = 2.5,
            OvertimeDate = new CustomDateTimeModel(new DateTime(Year, Month, 5, 12, 0, 0, DateTimeKind.Utc)),
            Notes = "Left early on Friday",
        });

        // This action answers with EmptyResult rather than JSON.
        Assert.IsType<EmptyResult>(result);
        // The new row is found by person and by the 2.5 hours posted, and its id opens the edit
        // form.
        int id = Convert.ToInt32(site.Scalar("SELECT id FROM dbo.WorkOvertimeDisposal WHERE PersonId = @person AND Hours = 2.5", ("@person", site.PersonId)));
        var edit = await site.RenderAsync<AttendanceController>(c => c.EditOvertimeDisposal(id));
        Assert.Contains("action=\"/Attendance/EditOvertimeDisposal\"", edit);
        Assert.Contains("Left early on Friday", edit);
        // 2[.,]5 accepts the hours written with either decimal separator.
        Assert.Matches("name=\"Hours\"[^>]*value=\"2[.,]5\"", edit);
    }

    [Fact]
    public void EditedOvertimeCorrection_KeepsWhoInsertedIt()
    {
        using var site = new ViewRendering();
        int colleague = Convert.ToInt32(site.Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) OUTPUT INSERTED.iPersonId VALUES (N'Colleague', GETUTCDATE())"));
        // The row is seeded in SQL so that CreatedByPersonId can name someone other than the
        // signed-in person who edits it.
        int id = Convert.ToInt32(site.Scalar("INSERT dbo.WorkOvertimeDisposal (PersonId, Hours, [Date], Notes, CreatedByPersonId) OUTPUT INSERTED.id VALUES (@person, 2.5, '2026-11-05T12:00:00', N'Left early', @colleague)",
            ("@person", site.PersonId), ("@colleague", colleague)));

        var result = site.Controller<AttendanceController>().EditOvertimeDisposal(new AttendanceOvertimeDispose
        {
            OvertimeDisposalId = id,
            PersonId = site.PersonId,
            Hours = 3,
            OvertimeDate = new CustomDateTimeModel(new DateTime(Year, Month, 5, 12, 0, 0, DateTimeKind.Utc)),
            Notes = "Left early on Friday",
        });

        Assert.IsType<EmptyResult>(result);
        // The filter on Hours = 3 shows the edit was saved. CreatedByPersonId must still be the
        // colleague, not the editor.
        Assert.Equal(colleague, Convert.ToInt32(site.Scalar("SELECT CreatedByPersonId FROM dbo.WorkOvertimeDisposal WHERE id = @id AND Hours = 3", ("@id", id))));
    }

    [Fact]
    public void DayWithEightHoursWorkedAndNoneReported_ShowsEightHoursOutOfTolerance()
    {
        using var site = new ViewRendering();
        _ = site.Services;
        var day = new DateTime(Year, Month, 3);

        // 8 hours of work time, nothing reported, a tolerance of 15 minutes
        var intervals = new AttendanceIntervalsModel([], [], [], day, site.PersonId, 8, "", true, day, day.AddDays(1), false, 15);

        // The constructor works out the labels. With nothing reported, the unreported time is the
        // full 8 hours as a negative, -08:00. That is far beyond the 15-minute tolerance, so
        // OutOfTolerance is true.
        Assert.Equal("08:00", intervals.WorkTimeLabel);
        Assert.Equal("-08:00", intervals.UnreportTimeLabel);
        Assert.True(intervals.OutOfTolerance);
    }

    [Fact]
    public async Task FinishWorkAfterMidnight_StopsTheWorkStillRunning()
    {
        using var site = new ViewRendering();
        _ = site.Services;
        // After this call the person has an open work interval. The asserts below count it closed:
        // one stopped row and no open one.
        tPerson.AttendanceTurnOn(site.PersonId);

        var form = await site.RenderAsync<AttendanceController>(c => c.FinishWorkAfterMidnight());
        Assert.Contains("action=\"/Attendance/FinishWorkAfterMidnight\"", form);
        Assert.Contains("name=\"bStopWorkAtDate\"", form);

        // "end now" chosen
        var result = site.Controller<AttendanceController>().FinishWorkAfterMidnight(new AttendanceWorkingOverMidnightModel
        {
            StartWork = new CustomDateTimeModel(),
            EndWork = new CustomDateTimeModel(),
            bStopWorkAtDate = false,
        });

        Assert.IsType<JsonResult>(result);
        // Both counts together show the running interval was closed, not deleted or duplicated.
        Assert.Equal(0, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tWorkTime WHERE liPersonId = @person AND dStop IS NULL", ("@person", site.PersonId))));
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tWorkTime WHERE liPersonId = @person AND dStop IS NOT NULL", ("@person", site.PersonId))));
    }

    [Fact]
    public void NonReportedTime_OfAChosenDay_IsTheDaysWorkInTheDefaultTimeZone()
    {
        using var site = new ViewRendering();
        // The times are stored as given, 8:00 to 17:00 on the 3rd, which is nine hours.
        site.Scalar("INSERT dbo.tWorkTime (liPersonId, dStart, dStop) VALUES (@person, @start, @stop); SELECT 0",
            ("@person", site.PersonId), ("@start", new DateTime(Year, Month, 3, 8, 0, 0)), ("@stop", new DateTime(Year, Month, 3, 17, 0, 0)));

        // an entry's work time asks for the day chosen, with no offset of the browser's time zone
        var result = site.Controller<Controllers.Common.PersonController>().NonReportedTime(site.PersonId, new DateTime(Year, Month, 3), null, null);

        // JObject.FromObject reads the anonymous result's value property. The nine stored hours
        // appear as 9:00.
        Assert.Equal("9:00", Newtonsoft.Json.Linq.JObject.FromObject(Assert.IsType<JsonResult>(result).Value!)["value"]!.ToString());
    }

    /// <summary>
    /// GetMethod looks the action up by name, so it throws if the controller has several methods
    /// with that name. Because inherit is false, both attributes must be declared on the action
    /// itself.
    /// </summary>
    static void AssertPostWithAntiForgery(string action)
    {
        var method = typeof(AttendanceController).GetMethod(action)!;
        Assert.NotNull(method.GetCustomAttributes(typeof(HttpPostAttribute), false).SingleOrDefault());
        Assert.NotNull(method.GetCustomAttributes(typeof(ValidateAntiForgeryTokenAttribute), false).SingleOrDefault());
    }

    [Fact]
    public void DeletedWork_IsOnlyTheOwnInterval_NotAColleagues()
    {
        using var site = new ViewRendering();
        _ = site.Services;
        int colleague = Convert.ToInt32(site.Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) OUTPUT INSERTED.iPersonId VALUES (N'Colleague', GETUTCDATE())"));
        // Both intervals have the same times, so only the owner tells them apart.
        int own = Convert.ToInt32(site.Scalar("INSERT dbo.tWorkTime (liPersonId, dStart, dStop) OUTPUT INSERTED.iWorkTimeId VALUES (@person, '2026-11-03T08:00:00', '2026-11-03T17:00:00')", ("@person", site.PersonId)));
        int theirs = Convert.ToInt32(site.Scalar("INSERT dbo.tWorkTime (liPersonId, dStart, dStop) OUTPUT INSERTED.iWorkTimeId VALUES (@person, '2026-11-03T08:00:00', '2026-11-03T17:00:00')", ("@person", colleague)));

        site.Controller<AttendanceController>().DeleteWork(own);
        // The colleague's interval is deleted as the signed-in person. The result is not checked,
        // only that the row survives.
        site.Controller<AttendanceController>().DeleteWork(theirs);

        AssertPostWithAntiForgery(nameof(AttendanceController.DeleteWork));
        Assert.Equal(0, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tWorkTime WHERE iWorkTimeId = @id", ("@id", own))));
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tWorkTime WHERE iWorkTimeId = @id", ("@id", theirs))));
    }

    [Fact]
    public void DeletedTimeOff_IsOnlyTheOwnDay_NotAColleagues()
    {
        using var site = new ViewRendering();
        _ = site.Services;
        int colleague = Convert.ToInt32(site.Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) OUTPUT INSERTED.iPersonId VALUES (N'Colleague', GETUTCDATE())"));
        int own = Convert.ToInt32(site.Scalar("INSERT dbo.tTimeOff (liPersonId, liTimeOffKindId, dTimeOff) OUTPUT INSERTED.iTimeOffId VALUES (@person, 2, '2026-11-03')", ("@person", site.PersonId)));
        // The two days off differ only in their owner.
        int theirs = Convert.ToInt32(site.Scalar("INSERT dbo.tTimeOff (liPersonId, liTimeOffKindId, dTimeOff) OUTPUT INSERTED.iTimeOffId VALUES (@person, 2, '2026-11-03')", ("@person", colleague)));

        site.Controller<AttendanceController>().DeleteTimeOff(own);
        // As with work, only the surviving row shows that the colleague's day was refused.
        site.Controller<AttendanceController>().DeleteTimeOff(theirs);

        AssertPostWithAntiForgery(nameof(AttendanceController.DeleteTimeOff));
        Assert.Equal(0, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tTimeOff WHERE iTimeOffId = @id", ("@id", own))));
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.tTimeOff WHERE iTimeOffId = @id", ("@id", theirs))));
    }

    [Fact]
    public async Task RemovedOvertimeCorrection_IsOnlyTheOwn_AndThePagePostsItWithTheToken()
    {
        using var site = new ViewRendering();
        _ = site.Services;
        int colleague = Convert.ToInt32(site.Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) OUTPUT INSERTED.iPersonId VALUES (N'Colleague', GETUTCDATE())"));
        int own = Convert.ToInt32(site.Scalar("INSERT dbo.WorkOvertimeDisposal (PersonId, Hours, [Date], Notes, CreatedByPersonId) OUTPUT INSERTED.id VALUES (@person, 2.5, '2026-11-05T12:00:00', N'Left early', @person)", ("@person", site.PersonId)));
        int theirs = Convert.ToInt32(site.Scalar("INSERT dbo.WorkOvertimeDisposal (PersonId, Hours, [Date], Notes, CreatedByPersonId) OUTPUT INSERTED.id VALUES (@person, 2.5, '2026-11-05T12:00:00', N'Left early', @person)", ("@person", colleague)));

        // Removing one's own correction returns EmptyResult. A colleague's correction returns
        // ForbidResult and is left untouched.
        Assert.IsType<EmptyResult>(site.Controller<AttendanceController>().RemoveOvertimeDisposal(own));
        Assert.IsType<ForbidResult>(site.Controller<AttendanceController>().RemoveOvertimeDisposal(theirs));

        AssertPostWithAntiForgery(nameof(AttendanceController.RemoveOvertimeDisposal));
        // Removal sets RemovedDate on the row instead of deleting it.
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.WorkOvertimeDisposal WHERE id = @id AND RemovedDate IS NOT NULL", ("@id", own))));
        Assert.Equal(1, Convert.ToInt32(site.Scalar("SELECT COUNT(*) FROM dbo.WorkOvertimeDisposal WHERE id = @id AND RemovedDate IS NULL", ("@id", theirs))));
        var page = await site.RenderAsync<AttendanceController>(c => c.OvertimeDisposal(site.PersonId, Month, Year, null));
        // The page's script must send the removal with the anti-forgery token that the attribute
        // checked above requires.
        Assert.Matches(@"\$\.post\('/Attendance/RemoveOvertimeDisposal'[^)]*__RequestVerificationToken: antiForgeryToken\(\)", page);
    }

    [Fact]
    public void OvertimeCorrectionsGrid_OfAColleagueNotManaged_IsRefused()
    {
        using var site = new ViewRendering();
        _ = site.Services;
        int colleague = Convert.ToInt32(site.Scalar("INSERT dbo.tPerson (sPerson, dPersonCreated) OUTPUT INSERTED.iPersonId VALUES (N'Colleague', GETUTCDATE())"));
        // Builds the string parameters the grid is constructed from, differing only in the person
        // id.
        Dictionary<string, string> Sent(int person) => new() { ["PersonId"] = person.ToString(), ["CanAddOvertimeDisposal"] = "False" };

        Assert.Equal(site.PersonId, new AttendanceOvertimeDisposalGrid(Sent(site.PersonId)).PersonId);
        // The grid's own constructor refuses the colleague's id by throwing CustomHttpException,
        // before any rows are read.
        Assert.Throws<Infrastructure.CustomHttpException>(() => new AttendanceOvertimeDisposalGrid(Sent(colleague)));
    }
}
