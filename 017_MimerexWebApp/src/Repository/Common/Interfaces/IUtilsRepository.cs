/*
 * Declares one synchronous method that takes a person id and returns nothing.
 */
namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface IUtilsRepository
{
	void SetContextInfo(int personId);
}
