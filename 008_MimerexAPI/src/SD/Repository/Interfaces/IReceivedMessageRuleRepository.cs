/*
 * Declares one internal read returning rule sections as an IEnumerable.
 */
using Mimerex.API.SD.Model.ReceivedMessageRule;

namespace Mimerex.API.SD.Repository.Interfaces;

internal interface IReceivedMessageRuleRepository
{
	IEnumerable<RuleSection> GetAllOrdered();
}
