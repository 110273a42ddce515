/*
 * Declares an awaitable session lookup by GUID string and synchronous insert and removal. Removal
 * takes a Guid value rather than a string.
 */
using System;
using System.Threading.Tasks;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface IWebAppActiveSessionRepository
{
	Task<WebAppActiveSession> GetBySessionGuidAsync(string sessionGuid);
	
	void InsertNewSession(WebAppActiveSession session);
	void RemoveSession(Guid sessionGuid);
}
