/*
 * Shared enumerations for build stage, compare mode, error code and module code. Members without
 * explicit values are numbered by position, so inserting one renumbers every member after it.
 */
using System.Linq.Expressions;
using CYRINO.CORE.BLL;

using System.Net.Mail;
using System.Web.UI;

#region Structures

namespace CYRINO.CORE
{
	public enum ApplicationBuildType
	{
		Beta1,
		Beta2,
		Beta3,
		Beta4,
		Beta5,
		RC1,
		RC2,
		RC3,
		RC4,
		RC5,
		GA
	}

	public enum CompareMethod
	{
		Binary = 0,
		Text = 1
	}

	public enum LTErrorCodes
	{
		ERROR00001,
		ERROR10001,
		ERROR20001
	}

	public enum ModuleNameEnumerator
	{
		DEB,
		ESS,
		EXT,
		GEN,
		HRM,
		INV,
		MED,
		PAY,
		POS,
		PUR,
		REC,
		REP,
		SAA,
		LTT,
		DBI,
		HEL,
		WEB,
        ASM,
        FMS
	}
}

#endregion Structures
