/*
 * Flags that give each ticket field its own power-of-two bit, from 1 to 16384, so fields combine
 * with OR and are tested with masks. The three group masks share no bits and together cover all
 * fifteen field bits.
 */
using System;

namespace Mimerex.API.SD.Model;

[Flags]
public enum TicketField
{
	None = 0,
	MessageTag = 1,
	Name = 2,
	Deadline = 4,
	SolverGroup = 8,
	Solver = 16,
	User = 32,
	Account = 64,
	UserEmail = 128,
	UserPhone = 256,
	UserMobile = 512,
	Section = 1024,
	Sla = 2048,
	Priority = 4096,
	Created = 8192,
	DeviceNumber = 16384,
	/// <summary>
	/// Including None adds nothing, because ORing with zero leaves a mask unchanged.
	/// </summary>
	GeneralFields = None | MessageTag | Name | Deadline | SolverGroup | Solver, // 31
	UserFields = User | Account | UserEmail | UserPhone | UserMobile,  // 992
	DetailFields = Section | Sla | Priority | Created | DeviceNumber, // 31744
	AllFields = GeneralFields | UserFields | DetailFields // 32767
}
