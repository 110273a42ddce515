/*
 * Keeps the software library download settings as columns of MimerexServiceSettings. One method
 * maps those columns onto SwLibModel, and the other writes the model's values back. Each method
 * opens its own ConnectionScope and passes its transaction to Dapper.
 */
namespace Mimerex.WebApp.Repository.AM
{
    using Mimerex.WebApp.Infrastructure.Data;
    using Mimerex.WebApp.Models.Admin.SettingsAM;
    using Mimerex.WebApp.Repository.AM.Interfaces;

    using Dapper;

    public class ServerRepository : IServerRepository
    {
        /// <summary>
        /// Reads the software library download settings from MimerexServiceSettings, using aliases
        /// so the columns map onto SwLibModel property names.
        /// </summary>
        public SwLibModel GetSwLibSetting()
        {
            var query = @"
        select
            SwLibDownloadLib DownloadLib,
            SwlibEvalAllDetAfterDownload EvalAllDetAfterDownload,	
            SwlibCheckNewLibDays CheckNewLibDays,
            SwLibSearchUnknownSW SearchUnknownSW,
            SwlibSendAnon SendAnonymously,
            SwLibSendContactEmail SendContactEmail,
            SwLibLoadFromPath LoadFromPath
        from MimerexServiceSettings";

            using var scope = ConnectionScope.Get();
            // With no where or order, the first row the server returns is used; an empty table
            // yields the default value.
            var result = scope.Connection.QueryFirstOrDefault<SwLibModel>(query, null, scope.Transaction);
            return result;
        }

        public void UploadSwLibSettings(SwLibModel model)
        {
            // Has no where clause, so every row in MimerexServiceSettings is updated, and nothing
            // changes when the table is empty.
            var query = @"
            update MimerexServiceSettings set 
	        SwLibDownloadLib = @DownloadLib,
            SwlibEvalAllDetAfterDownload = @EvalAllDetAfterDownload,	
            SwlibCheckNewLibDays = @CheckNewLibDays,
            SwLibSearchUnknownSW = @SearchUnknownSW,
            SwlibSendAnon = @SendAnonymously,
            SwLibSendContactEmail = @SendContactEmail,
            SwLibLoadFromPath = @LoadFromPath";

            using var scope = ConnectionScope.Get();
            // The anonymous object's property names become the @ parameter names, so each one must
            // match a name in the query text.
            scope.Connection.Execute(query,
                new
                {
                    model.DownloadLib,
                    model.EvalAllDetAfterDownload,
                    model.CheckNewLibDays,
                    model.SearchUnknownSW,
                    model.SendAnonymously,
                    model.SendContactEmail,
                    model.LoadFromPath
                },
                scope.Transaction
            );
        }
    }
}
