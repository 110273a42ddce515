/*
 * Loads, saves and deletes MS SCCM connection settings through a repository the class creates
 * itself, mapping a loaded record to a model.
 */
using System;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Models.Admin.SettingsAM;
using Mimerex.WebApp.Mappers.AM;

namespace Mimerex.WebApp.Service.AM
{
	public class SccmConnectionService : ISccmConnectionService
	{
        /// <summary>
        /// The field is public, so the repository can be replaced after construction.
        /// </summary>
        public ISccmConnectionRepository sccmConnectionRepository = new SccmConnectionRepository();        

        public SccmConnectionModel GetById(int connId)
        {
            // An unknown id throws with the id in the message instead of returning null.
            var connection = sccmConnectionRepository.GetById(connId) ?? throw new InvalidOperationException($"MS SCCM connection with ID {connId} not found");
            var sccmConnectionModel = SettingsAMMapper.ToSccmConnectionModel(connection);
            return sccmConnectionModel;
        }

        public void UpdateOrCreate(SccmConnection sccmConnection)
        {   
            ArgumentNullException.ThrowIfNull(sccmConnection, nameof(sccmConnection));
            
            // An id of 0 marks a new connection; any other id, negative included, goes to Update.
            if (sccmConnection.id == 0) 
            {
                sccmConnectionRepository.Create(sccmConnection);
            }
            else 
            {
                sccmConnectionRepository.Update(sccmConnection);
            }            
        }

        public void Delete(int connId)
        {
            // The record is loaded first, so an unknown id throws before Delete is called.
            var connection = sccmConnectionRepository.GetById(connId) ?? throw new InvalidOperationException($"MS SCCM connection with ID {connId} not found.");
            sccmConnectionRepository.Delete(connection);
        }
    }
}
