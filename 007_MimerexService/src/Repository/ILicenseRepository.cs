/*
 * Repository contract for scheduled license assignment. It offers a check for whether any
 * auto-assign entry exists, a fetch of the tblLicHist rows due now, and a call that clears the
 * auto-assign-now mark for one row.
 */
using Mimerex.API.AM.Model.Kind;
using Mimerex.API.Common.Helpers;
using Mimerex.API.Common.Model.Constants;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Context.Model.Application;
using Mimerex.API.MS.Model.Clients.Collector.PropertyApi;
using Mimerex.API.MS.Model.Clients.Collector.SoftwareApi;
using Mimerex.API.SM.Model;
using Mimerex.Apps;
using Mimerex.Service.Interfaces;
using Mimerex.Service.Models.Common;
using Mimerex.Service.Services;
using Mimerex.Service.UnitOfWork;
using Dapper;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;

namespace Mimerex.Service.Repository
{
    public interface ILicenseRepository
    {
        bool AutoAssignLicenseExists();
        IEnumerable<tblLicHist> GetLicensesToAssignNow();
        /// <summary>
        /// Takes the int id of one tblLicHist row, such as a row returned by
        /// GetLicensesToAssignNow.
        /// </summary>
        void UnsetAutoAssignNow(int intLicHistId);
    }

}
