/*
 * Loads and stores detection settings that span two tables: the restriction flag in
 * tblSystemSetting and the scheduled evaluation and auto-load options in MimerexServiceSettings.
 * Reading joins both into one DetectionModel, while writing goes through two separate methods, one
 * for each table.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Admin.SettingsAM;
using Dapper;
using Mimerex.WebApp.Repository.AM.Interfaces;

namespace Mimerex.WebApp.Repository.AM
{
    public class DetectionRepository : IDetectionRepository
    {
        public DetectionModel GetDetectionSettings()
        {
            string sql = @"
            select top 1
	        tss.bolDetect_RestrictDetectionCnt KeepOnlyOneDetection,
	        s.SchedEvalActive, 
	        s.SchedEvalTimeFrom, 
	        s.SchedEvalTimeTo, 
	        s.SchedEvalDayExc,
	        s.AutoLoadActive,
	        s.AutoLoadFolder,
	        s.AutoLoadDeleteOnSucc,
	        s.AutoloadDeleteOnFail,
	        s.AutoLoadStorageConString
        from tblSystemSetting tss
        cross join MimerexServiceSettings s";

            using ScopeInfo scope = ConnectionScope.Get();
            // The cross join pairs every row of both tables and top 1 keeps one pair. If either
            // table is empty, the result is null.
            DetectionModel det = scope.Connection.QueryFirstOrDefault<DetectionModel>(sql, null, scope.Transaction);

            return det;
        }

        public void UpdateDetectionCountRestrictionSettings(bool keepOneDetection)
        {
            // There is no where clause, so every row of tblSystemSetting gets the flag.
            string sql = "update tblSystemSetting set bolDetect_RestrictDetectionCnt = @keepOneDetection";

            using ScopeInfo scope = ConnectionScope.Get();
                scope.Connection.Execute(sql, new { keepOneDetection }, scope.Transaction);
        }

        /// <summary>
        /// Has no where clause and overwrites every row of MimerexServiceSettings. All fields are
        /// written, so a null in the model clears the stored value.
        /// </summary>
        public void UploadDetectionSettings(DetectionModel model)
        {
            string sql = @"
            update MimerexServiceSettings set 
            SchedEvalActive = @SchedEvalActive,
            SchedEvalTimeFrom = @SchedEvalTimeFrom,	
            SchedEvalTimeTo = @SchedEvalTimeTo,
            SchedEvalDayExc = @SchedEvalDayExc,
            AutoLoadActive = @AutoLoadActive,
	        AutoLoadFolder = @AutoLoadFolder,
	        AutoLoadDeleteOnSucc = @AutoLoadDeleteOnSucc,
	        AutoloadDeleteOnFail = @AutoloadDeleteOnFail,
	        AutoLoadStorageConString = @AutoLoadStorageConString";

            using ScopeInfo scope = ConnectionScope.Get();
            // Dapper binds each anonymous member to the SQL parameter of the same name, and the
            // member names come from the model properties. Renaming a property therefore breaks
            // the binding unless the matching @ parameter is renamed with it.
            scope.Connection.Execute(sql, new
            {
                model.SchedEvalActive,
                model.SchedEvalTimeFrom,
                model.SchedEvalTimeTo,
                model.SchedEvalDayExc,
                model.AutoLoadActive,
                model.AutoLoadFolder,
                model.AutoLoadDeleteOnSucc,
                model.AutoloadDeleteOnFail,
                model.AutoLoadStorageConString

            }, scope.Transaction);
        }
    }
}
