/*
 * Internal license kinds whose values are single-character codes, letters or digits; four members
 * are marked obsolete, and None uses 'Z'.
 */
using System;

namespace TypeMock
{
	internal enum LicenseType
	{
		Enterprise = 'A',
		EnterpriseTimed = 'B',
		EnterpriseTemp = '2',
		EvaluationTimed = '7',
		EvaluationExtended = 'O',
		[Obsolete("professional licenses are obsolete starting version 5.0")]
		Professional = 'E',
		[Obsolete("professional licenses are obsolete starting version 5.0")]
		ProfessionalTimed = 'F',
		[Obsolete("professional licenses are obsolete starting version 5.0")]
		ProfessionalTemp = '3',
		[Obsolete("community licenses are obsolete starting version 5.0")]
		CommunityExtended = 'L',
		None = 'Z'
	}
}
