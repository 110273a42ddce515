/*
 * Values run from 0 to 2, so default zero means Ok.
 */
namespace Mimerex.API.SD.Repository.Interfaces;

public enum BackResolutionState
{
	Ok = 0,
	OutOfDeadlineOrCreation = 1,
	InFuture = 2
}
