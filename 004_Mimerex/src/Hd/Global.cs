using Mimerex.ActivationKey.Modules;
using System.Collections.Generic;

namespace Mimerex.Hd
{
	/// <summary>
	/// Members after Email are numbered implicitly (Telephone = 2 ... Notification = 11), so
	/// inserting or reordering members changes the stored values.
	/// </summary>
	public enum ActKind
	{
		Email = 1,
		Telephone,
		Meeting,
		Letter,
		VoiceMessage,
		WrittenWord,
		Form,
		Note,
		Process,
		Others,
		Notification
	}

	/// <summary>
	/// The values are stored codes from 1 to 12, numbered implicitly in order. New members must
	/// only be appended.
	/// </summary>
	public enum ActOperation //Akció elvégzése (sAction8 mező leírása)
	{
		ChangeStatus = 1,//1=státusz csere, kerdes_statusz
		AssignedToSolver,//2=szakértő hozzárendelése, 	kerdes_hozzarend
		Resolved,//3=megoldott státusz beállítása, 	kerdes_megoldott
		Reopened,//4=újranyitott státusz beállítása, 	kerdes_ujranyitott
		DeadlineChange,//5=határidő módosítása,
		DeadlineSet,//6=határidő megadása, 		kerdes_hatarido
		DeadlineCancelled,//7=határidő törlése, 		kerdes_hataridotorol
		SlaChanged,//8=szerződés módosítása,	kerdes_agrmod
		ReturnedToOperator,//9=központi operátorhoz visszaküldése, 		kerdes_visszakuld
		MovedToService,//10=más helpdesk szekcióhoz mozgatás, 	kerdes_move
		Closed,//11=lezárt státusz beállítása 		kerdes_lezart
		MergeRequests//12=egyesítés másik HelpdesktIcketTel
	}

	public interface ILicGenerator
	{
		string Generate(string Organization, IEnumerable<LicenseModule> Modules);
	}

	/// <summary>
	/// Numbered from 1 in declaration order, so the order must stay fixed.
	/// </summary>
	public enum RoleBehavior
	{
		Custom = 1,
		PersonWorking,
		Administrators,
		ApplicationAdmins,
		SoftwareAdmins,
		TeamManagers
	}

	public interface ILicGeneratorOld
	{
		string ConstructLicence(int LicType, int LicItem, int LicenceItems, System.DateTime Valid);
		string GenerateActivationKey(int LicType, string Company, string Licence);
	}

	/// <summary>
	/// Values 5 and 8 are unused. Removed, Recovered and Expired keep explicit numbers that must
	/// not shift.
	/// </summary>
	public enum TicketState
	{
		New = 1,
		SolverAssigned,
		Resolved,
		Open,
		Removed = 6,
		Recovered = 7,
		Expired = 9
	}
}
