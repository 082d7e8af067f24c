/*
 * Checks license codes and stores the current license and company name. A code must have five
 * dash-separated groups of four characters. Check moves some characters by fixed swaps, hashes the
 * leading characters plus the upper-cased company name with SHA-1, and requires hex pairs later in
 * the code to match that hash. A type character then picks the rule that compares the code's date
 * with today, the assembly's link time or the date stored in a marker file. Values live under a
 * machine-wide registry key, or in process environment variables when TMOCK_NO_REGISTRY holds a
 * positive number. The file folder and the version date are computed once and kept in static
 * fields.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Security.Permissions;
using System.Security;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;

namespace TypeMock
{
	internal class Core
	{

		/// <summary>
		/// Set once when the type is first used; the file names below begin with a backslash
		/// because they are simply appended to it.
		/// </summary>
		private static readonly string PATH_FOR_FILES = GetPathForSystemFiles();
		const string FILE_FOR_TEMP = "\\tmCore.dll";
		internal const string FILE_FOR_EVAL = "\\tmService.dll";
		/// <summary>
		/// Days an evaluation lasts, counted from the date stored in the evaluation file by
		/// DaysForEvaluation.
		/// </summary>
		const int EVALUATION_DURATION = 21;
		/// <summary>
		/// Days a temporary license lasts, counted by CheckTemp from the date stored in the temp
		/// file.
		/// </summary>
		const int TEMP_LICENSE_DURATION = 30;

		/// <summary>
		/// Position in a PE file's DOS header that holds the 32-bit offset of the PE signature;
		/// VersionDate reads it from the assembly file.
		/// </summary>
		const int PeHeaderOffset = 60;
		/// <summary>
		/// Distance from the PE signature to the linker time stamp: four signature bytes, then the
		/// two-byte machine field and the two-byte section count.
		/// </summary>
		const int LinkerTimestampOffset = 8;

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
		static readonly string FULL_FILENAME_FOR_TEMP = PATH_FOR_FILES + FILE_FOR_TEMP;
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
		internal readonly static string FULL_FILENAME_FOR_EVAL = PATH_FOR_FILES + FILE_FOR_EVAL;

		/// <summary>
		/// Negative so VersionDate moves the link date back a week: a build linked on the 15th
		/// gives the 8th, so Professional and Enterprise codes dated up to seven days before the
		/// build still pass.
		/// </summary>
		const int GRACE_DAYS = -7;

		/// <summary>
		/// Cached result of VersionDate, shared by every instance; it is only meaningful once
		/// dateSet is true.
		/// </summary>
		static DateTime versionDate;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2105:ArrayFieldsShouldNotBeReadOnly")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1802:UseLiteralsWhereAppropriate")]
        public readonly string DEMO_LICENSE = "Demo License";

		static bool dateSet = false;

		bool isAutoReg;

		/// <summary>
		/// The auto-registration flag set here decides whether CompanyName, License and
		/// ShowLicensePopUp use environment variables or the registry.
		/// </summary>
		public Core()
		{
			IsAutoReg = false;

			string val = System.Environment.GetEnvironmentVariable("TMOCK_NO_REGISTRY");

			// An unset or empty variable keeps registry mode.
			if(string.IsNullOrEmpty(val)) return;

			if(val.StartsWith("0x") || val.StartsWith("0X"))
			{
				// Only the leading characters are trimmed, and the rest is still parsed as
				// decimal: "0x10" becomes "10" and gives 10. Text that is not a number makes
				// int.Parse throw out of the constructor.
				val = val.TrimStart(new char[]{'0','x'}); 
			}

			// Zero or a negative number keeps registry mode; any positive number switches to
			// environment variables.
			if(int.Parse(val) > 0)
			{ 
				IsAutoReg=true;
			}
		}


		bool IsAutoReg
		{
			get { return isAutoReg; }
			set { isAutoReg=value; }
		}


		DateTime VersionDate
		{
			get
			{
				// Only the first call reads the file; later calls, from any instance, return the
				// cached static value.
				if(!dateSet)
				{
					string codeBase = Assembly.GetCallingAssembly().GetName().CodeBase;
					codeBase = codeBase.Remove(0, ("file:///").Length);
					codeBase = codeBase.Replace("/", "\\");

					// Read file PE header (first 2048 bytes)
					byte[] headerBytes = new byte[2048];
					using (System.IO.Stream file = new FileStream(codeBase, FileMode.Open, FileAccess.Read))
					{
						// The first 2048 bytes are expected to hold both the DOS header and the PE
						// header that the two offsets point into.
						file.Read(headerBytes, 0, 2048);
					}

					// Read offset for PE header
					int offset = BitConverter.ToInt32(headerBytes, PeHeaderOffset);

					// Read linker timestamp
					int linkerTimestamp = BitConverter.ToInt32(headerBytes, offset + LinkerTimestampOffset);

					// The linker time stamp counts seconds since 1 January 1970, UTC.
					DateTime epoch = new DateTime(1970, 1, 1,0,0,0);
					epoch = epoch.AddSeconds(linkerTimestamp);
					epoch = epoch.AddDays(GRACE_DAYS);
					// After the grace days, the whole hours of the local UTC offset are added, so
					// on a UTC+2 machine the date moves two hours later.
					versionDate = epoch.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(epoch).Hours); 
					dateSet = true;
				}
				return versionDate;
			}
		}


		[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
		[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "short", Justification = "Used for percise and restricted operations")]
		public string GetLicenseString(string license)
		{
			// Dashes are removed first, so the swap positions count only key characters.
			license = license.Replace("-", "");
			if(license.Length < 13)	return string.Empty;

			char[] chars = license.ToCharArray();
			// Same four swaps as Check, which bring the day, month and year characters to
			// positions 0 to 2 and the type character to position 3.
			Swap(chars, 5,0);	
			Swap(chars, 13,1);	
			Swap(chars, 7,2);	
			Swap(chars, 9,3);	
			// Each date part is a letter offset: the day counts from 'A' ('K' gives 10), the month
			// from 'B' ('D' gives 2) and the year from 'C' starting at 2005 ('E' gives 2007).
			int day = chars[0] - 65;
			int month = chars[1]  - 66;
			int year = chars[2] - 67 + 2005;
			int shortN;

			// The character at position 4 chooses how the count is encoded, following the same
			// rules as GetLicenseNumber.
			if(isLargeNumber(chars[4]))
			{
				string number = new string(chars,6,2);
				shortN = Int32.Parse(number, NumberStyles.HexNumber);
				if(chars[4] != '9')
					shortN *= 50;
			}
			else
			{
				shortN =(chars[4] - 65) + 1;
				if(shortN < 0)
					shortN = (chars[4] - 48) + 26 + 1;
			}

			// The text joins year, month and day with "x", then adds the type character and the
			// count, so the example above gives "2007x2x10x" followed by those two.
			return year.ToString() + "x" + month + "x" + day + "x" + chars[3] + shortN;

		}


		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
		public string GetLicenseString() 
		{
			// Reads the License property, so the code comes from the registry or from the
			// environment, depending on the mode.
			return GetLicenseString(License);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1800:DoNotCastUnnecessarily")]
		public bool DemoEnabled(string code, string companyName)
		{
			// Only this one fixed code is accepted; companyName is ignored.
			return code == "DEMO-UF34-F3XD-IURR-98YY";
		}

		public static bool IsEvaluation(string code)
		{
			return GetLicenseType(code) == LicenseType.EvaluationTimed || 
				GetLicenseType(code) == LicenseType.EvaluationExtended;
		}

		public bool IsEvaluationTimed(string code)
		{
			return GetLicenseType(code) == LicenseType.EvaluationTimed;
		}

		public bool IsEvaluationExtended(string code)
		{
			return GetLicenseType(code) == LicenseType.EvaluationExtended;
		}

		public bool IsExtended()
		{
			// Extended means either the evaluation or the community variant of the type read from
			// the stored License.
			return GetLicenseType(License) == LicenseType.EvaluationExtended || GetLicenseType(License) == LicenseType.CommunityExtended;
		}

		public bool IsCommunity()
		{
			// A stored code too short to carry a type counts as None, and so as community.
			return GetLicenseType(License) == LicenseType.None || GetLicenseType(License) == LicenseType.CommunityExtended;
		}

		private static LicenseType GetLicenseType(string code)
		{
			// Index 11 in the dashed form is the second character of the third group. Check
			// reaches the same character as dateChar[3] after swapping positions 9 and 3 of the
			// dash-free code.
			string c = StripLicenseIfPrefixExists(code);
			if(c.Length < 11) return LicenseType.None;

			// The enum values are character codes, so the character is cast directly to
			// LicenseType.
			return (LicenseType) c[11];
		}

		private static string StripLicenseIfPrefixExists(string code)
		{
			//remove prefix - if exists
			if(code.Split('-').Length > 5)
			{
				return code.Remove(0,5);
			}
		
			return code;
		
		}

		public static bool IsTemporary(string code)
		{
			LicenseType t = GetLicenseType(code);
			return  t == LicenseType.EnterpriseTemp || t == LicenseType.ProfessionalTemp;  
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object", Justification = "Undesirable but preserved to avoid API Breaking changes")]
		public static bool IsEnterprise(string license)
		{
			LicenseType t = GetLicenseType(license);
			return t == LicenseType.Enterprise || t == LicenseType.EnterpriseTimed || t == LicenseType.EnterpriseTemp;
		}

		[Obsolete ("Professional licenses are obsolete starting version 5.0")]
		public bool IsProfessional(CoreEnum result)
		{
			LicenseType t = GetLicenseType(License);
			return t == LicenseType.Professional || t == LicenseType.ProfessionalTemp || t == LicenseType.ProfessionalTimed;
		}


		[Obsolete ("Professional licenses are obsolete starting version 5.0")]
		public static bool IsProfessional(string license)
		{
			LicenseType  t = GetLicenseType(license);
			return t == LicenseType.Professional || t == LicenseType.ProfessionalTemp || t == LicenseType.ProfessionalTimed;
		}

		[Obsolete ("Community licenses are obsolete starting version 5.0")]
		public static bool IsCommunity(string license)
		{
			LicenseType  t = GetLicenseType(license);

			return t == LicenseType.CommunityExtended;
		}
		

		public CoreEnum Check(string code, string companyName)
		{
			int val;
			// Each shorter overload fills the outputs it does not return with locals and calls the
			// next; the overload below sets checkTempFile to true.
			return Check(code, companyName, out val);
		}


		public CoreEnum Check(string code, string companyName, out int daysTillEnd)
		{
			int val;
			return Check(code, companyName, out daysTillEnd, out val);
		}


		public CoreEnum Check(string code, string companyName, out int daysTillEnd, out int number)
		{
			return Check(code, companyName, out daysTillEnd, out number, true);
		}


		public CoreEnum Check(string code, string companyName, out int daysTillEnd, out int number, bool checkTempFile)
		{
			bool b;
			return Check(code, companyName, out daysTillEnd, out number, checkTempFile, out b);
		}


		public CoreEnum Check(string code, string companyName, out int daysTillEnd, out int number, bool checkTempFile, out bool isTemp)
		{
			bool b;
			return Check(code, companyName, out daysTillEnd, out number, checkTempFile, out isTemp, out b);
		}


		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public CoreEnum Check(string code, string companyName, out int daysTillEnd, out int number, bool checkTempFile, out bool isTemp, out bool isSite)
		{
			daysTillEnd = 0;
			number = 0;
			isTemp =false;
			isSite = false;

			string codeForCheck = code;
			// A plain code is 24 characters (five groups of four plus four dashes), so anything
			// longer is taken to start with a five-character prefix.
			if(codeForCheck.Length > 24)
			{
				codeForCheck = codeForCheck.Substring(5);
			}

			CoreEnum structCheck;
			try
			{
				structCheck = VerifyLicenseStructure(codeForCheck);
				if (structCheck != CoreEnum.Fine)
				{
					// When the shape is wrong and the evaluation ended more than 180 days ago,
					// OutOfDate is returned. If there is no evaluation file, DaysForEvaluation
					// throws and the catch below returns Failed.
					if(DaysForEvaluation() < -180)
					{
						return CoreEnum.OutOfDate;
					}

					return structCheck; 
				}
			}
			catch
			{
				return CoreEnum.Failed;
			}



			// The swaps work on the dash-free code, so their positions match GetLicenseString and
			// GetLicenseNumber.
			string licenseNoDash = codeForCheck.Replace("-", "");

			char[] dateChar = licenseNoDash.ToCharArray();
			Swap(dateChar, 5,0);	
			Swap(dateChar, 13,1);	
			Swap(dateChar, 7,2);	
			Swap(dateChar, 9,3);

			LicenseType licenseType = (LicenseType ) dateChar[3];

			if(licenseType == LicenseType.EnterpriseTemp || licenseType == LicenseType.ProfessionalTemp)
			{
				// Temporary types are hashed with an empty company name, so the same code passes
				// for any company.
				companyName = string.Empty;
			}

			CoreEnum dateStructCheck;
			try
			{
				// Any exception here, such as an index past a short code, is turned into Failed by
				// the catch.
				dateStructCheck = VerifyLicenseDateStructure(dateChar, companyName);
				if (dateStructCheck != CoreEnum.Fine)
				{
					if(DaysForEvaluation() < -180)
					{
						return CoreEnum.OutOfDate;
					}

					return dateStructCheck; 
				}

			}
			catch
			{
				return CoreEnum.Failed;
			}

			int day = dateChar[0] - 65;
			int month = dateChar[1]  - 66;
			int year = dateChar[2] - 67 + 2005;

			// '8' at position 4 marks a site license; it is also one of the large-count encodings
			// read by GetLicenseNumber.
			if(dateChar[4]== '8')
			{
				isSite = true;
			}
			number = GetLicenseNumber(dateChar);



			DateTime newDate;
			DateTime today;

			try
			{
				// A decoded date that does not exist, for example month 0 from 'A', throws here;
				// the outer catch then returns Failed.
				newDate = new DateTime(year, month, day);
				today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
				// The difference is taken from the current time and Days drops the fraction, so an
				// expiry 2.5 days away gives 2.
				TimeSpan ts = newDate.Subtract(DateTime.Now);

				daysTillEnd = ts.Days;

				switch(licenseType)
				{
					case LicenseType.EnterpriseTemp:
						isTemp = true;
						// CheckTemp replaces daysTillEnd with the days left on the temp file.
						return CheckTemp(out daysTillEnd, checkTempFile, CoreEnum.Fine); 
					case LicenseType.EnterpriseTimed:
						isTemp = true;
						// Compared with today at midnight, so the code still passes on its own
						// expiry day.
						if (newDate.CompareTo(today) < 0)
							return CoreEnum.OutOfDate;
						return CoreEnum.Fine ;
                    case LicenseType.ProfessionalTemp:
                        isTemp = true;
                        return CheckTemp(out daysTillEnd, checkTempFile, CoreEnum.Professional);
					case LicenseType.ProfessionalTimed:
						// Compared with the current time rather than with midnight, so this type
						// already fails during its expiry day.
						if (newDate.CompareTo(DateTime.Now) < 0)
							return CoreEnum.OutOfDate ;
						isTemp = true;
						return CoreEnum.Professional;
					case LicenseType.Professional:
						// The license date must not be before VersionDate, meaning the code has to
						// be dated no more than a week before this build was linked.
						if (newDate.CompareTo(VersionDate) < 0)
							return CoreEnum.OutOfDate ;
						return CoreEnum.Professional;
					case LicenseType.Enterprise:
						if (newDate.CompareTo(VersionDate) < 0)
							return CoreEnum.OutOfDate	;
						return CoreEnum.Fine ;
					case LicenseType.EvaluationTimed:
						// The encoded date is ignored; the result depends only on the evaluation
						// file's date.
						return CheckEvaluation(out daysTillEnd);
					case LicenseType.CommunityExtended:
						return CoreEnum.OutOfDate;	
					case LicenseType.EvaluationExtended:
						if (newDate.CompareTo(today) < 0)
							return CoreEnum.OutOfDate;
						return CoreEnum.Fine ;

					case LicenseType.None:
						// Uses the same 180-day evaluation rule as the structure checks above.
						if(DaysForEvaluation() < -180)
						{
							return CoreEnum.OutOfDate;
						}

						return CoreEnum.Failed;

					default:
						return CoreEnum.Failed;
				}
			}
			catch(Exception )
			{
				return CoreEnum.Failed;
			}
		}

		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Text.Encoding.GetBytes(System.String)")]
		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		private static CoreEnum VerifyLicenseDateStructure(char[] dateChar, string companyName)
		{
			// By default 6 characters are hashed and 7 pairs checked (indexes 6 to 19). With a
			// large-count marker, 8 characters are hashed, including the two hex count digits, and
			// 6 pairs are checked (8 to 19). Both together cover all 20 characters of the
			// dash-free code.
			int start = 6;
			int iterator = 7;
			if(isLargeNumber(dateChar[4]))
			{
				start = 8;
				iterator = 6;
			}

			string licCode = new string(dateChar, 0, start) + companyName.ToUpper(CultureInfo.CurrentCulture);
			SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
    
            
			UnicodeEncoding enc = new UnicodeEncoding();
			// UnicodeEncoding gives UTF-16 bytes, so each character adds two bytes to the hash
			// input.
			byte[] hashBytes = sha.ComputeHash(enc.GetBytes(licCode));
			// BitConverter.ToString writes upper-case hex pairs joined by dashes, such as "0A-1F",
			// so the split gives one pair per hash byte.
			string hashString = BitConverter.ToString(hashBytes);
			string[] bytesArray = hashString.Split('-');

			for(int i =0 ; i < iterator; i++)
			{
				string str = new string(dateChar, start + i*2, 2);
				// Only the even-numbered hash bytes (0, 2, 4 and so on) are compared, each against
				// the next two code characters.
				if(bytesArray[i*2] != str)
				{
					return CoreEnum.Failed;
				}
			}

			return CoreEnum.Fine;
		}


		[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
		private static int GetLicenseNumber(char[] dateChar)
		{
			int number;
			// '7', '8' or '9' means positions 6 and 7 hold a hex count: "1A" gives 26 with '9', or
			// 1300 with '7' or '8', which multiply by 50.
			if(isLargeNumber(dateChar[4]))
			{
				string n = new string(dateChar, 6, 2);
				number = Int32.Parse(n, NumberStyles.HexNumber);
				if(dateChar[4] != '9')
					number *= 50;
			}
			else
			{
				// Letters count from 'A' as 1. Digits fall below 'A' and go negative, so they are
				// remapped to count from '0' as 27 ('5' gives 32).
				number = (dateChar[4] - 65) + 1;
				
				if(number < 0)
					number = (dateChar[4] - 48) + 26 + 1;

			}

			return number;
		}


		private CoreEnum VerifyLicenseStructure(string codeForCheck)
		{
			// Any number of groups other than five, or any group not exactly four characters long,
			// returns Failed; nothing else about the characters is checked here.
			string[] arr = codeForCheck.Split('-');
			if(arr.Length != 5)
			{
				return CoreEnum.Failed;
			}

			for (int i = 0; i < arr.Length; i++)
			{
				if (arr[i].Length != 4)
				{
					return CoreEnum.Failed;
				}
			}

			return CoreEnum.Fine;
		}

		static bool isLargeNumber(char dateChar)
		{
			return dateChar == '9' || dateChar == '8' || dateChar == '7';
		}

		internal static string GetPathForSystemFiles()
		{
			// The last folder of the system directory is replaced with SysWOW64, so a path ending
			// in \System32 becomes the sibling \SysWOW64. It is used only if that folder exists;
			// otherwise the system directory is kept.
			string path = Environment.SystemDirectory;
			if(path!= string.Empty)
			{
				int pos = path.LastIndexOf(@"\");
				int len = path.Length;
				int count = len - pos;

				string pathFirst = path.Remove(pos, count) + @"\SysWOW64";
				if(Directory.Exists(pathFirst))
					path = pathFirst;
			}
			return path;
		}

		[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
		public bool NeedsTempFile(string code)
		{
			// True only for a temporary type with no file yet; an existing file keeps the start
			// date it was created with.
			return IsTemporary(code) && !File.Exists(FULL_FILENAME_FOR_TEMP);
		 
		}

		[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", MessageId = "file")]
		public void CreateTempFile()
		{
			using (Stream file = new FileStream(FULL_FILENAME_FOR_TEMP, FileMode.Create, FileAccess.Write))
			{
				// The file holds the eight bytes of the current ticks; FileDate later checks them
				// against the file's creation time.
				byte[] date = BitConverter.GetBytes(DateTime.Now.Ticks);
				file.Write(date, 0 , date.Length);
			}

		}
		

		[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
		public void HandleCreatingTempFile(string code)
		{
			try
			{
				if (NeedsTempFile(code))
				{
					CreateTempFile();
				}
				else //no error handling - if exists of not
				{
					// This runs whenever NeedsTempFile is false, whether the code is not temporary
					// or the file already exists; File.Delete raises no error for an absent file.
					File.Delete(FULL_FILENAME_FOR_TEMP);
				}
			}
			catch(UnauthorizedAccessException)
			{
				// Only access-denied errors get this message; other IO errors pass through
				// unchanged.
				throw new UnauthorizedAccessException(@"Could not set license, access to ""C:\Windows\system32"" is denied");
			}
  
		}


		[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
		private static void DeleteEvaluationFile()
		{
			if (File.Exists(FULL_FILENAME_FOR_EVAL))
			{
				File.Delete(FULL_FILENAME_FOR_EVAL);
			}
		}


		[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
		public void HandleEvaluationCode()
		{
			HandleEvaluationCode(string.Empty);
		}


		[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
		public void HandleEvaluationCode(string licensePrefix)
		{
			// A stored license that is already Fine is left as it is.
			CoreEnum result = Check(License, CompanyName);
			if (result == CoreEnum.Fine)
				return;

			// The registry flag is read and deleted for every result other than Fine, so it is
			// used up even when the result is Failed.
			bool isMajor = GetAndRemoveIsMajor();

			// An expired license is kept unless a major install set the flag; any other failure
			// falls through to a new evaluation.
			if(result == CoreEnum.OutOfDate && !isMajor)
				return;

			try
			{
				// Overwriting the evaluation file stores the current ticks, which starts a new
				// 21-day period.
				CreateTmService();
			}
			catch (UnauthorizedAccessException)
			{
				throw new UnauthorizedAccessException(@"Could not set license, access to  ""C:\Windows\system32"" is denied");
			}

			CompanyName = EVALUATION_DURATION + " Day Evaluation";
			// Check removes exactly five characters from codes longer than 24, so a prefix must be
			// five characters, such as four plus a dash, for the code to be read correctly.
			License = licensePrefix + @"91B4-AG6F-47B8-1D0C-1B55";
		}

		private static bool GetAndRemoveIsMajor()
		{
			RegistryKey key = GetTypemockKey(true);
			
			// If the value is missing, the default "1" applies, so a missing flag counts as a
			// major install.
			string value = key.GetValue("major","1") as string;
			bool major = (value == "1");

			key.DeleteValue("major",false);
			key.Close();

			return major;
			
		}

		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		private static void CreateTmService()
		{
			using (Stream file = new FileStream(FULL_FILENAME_FOR_EVAL, FileMode.Create, FileAccess.Write))
			{
				byte[] date = BitConverter.GetBytes(DateTime.Now.Ticks);
				file.Write(date, 0 , date.Length);
			}
		}

		/// <summary>
		/// Use this overload of GetVersionFromRegistry only to get the version of an already installed instance of Typemock
		/// </summary>
		private static string GetVersionFromRegistry()
		{
			RegistryKey registry = GetTypemockKey(false);
			// This text stays only if reading fails, since exceptions inside are swallowed; a key
			// without the value gives null instead.
			string version = "new Version";
			try
			{
				try
				{
					version = registry.GetValue("CurrentVersion") as string;
				}
				catch (Exception){}
			}
			finally
			{
				if (registry != null) registry.Close();
			}
			return version;
		}


		[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
		public void ReInvokeEvaluationLicense()
		{
			// Only whether the evaluation file exists is checked here, not its date.
			if(File.Exists(FULL_FILENAME_FOR_EVAL))
			{
				CompanyName = EVALUATION_DURATION + " Day Evaluation";
				License = "91B4-AG6F-47B8-1D0C-1B55";
			}	
		}

		[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
		public void UnRegisterEnterprise()
		{
			// A new instance reads TMOCK_NO_REGISTRY again, so the values are cleared in the
			// registry or in the environment according to the current setting.
			Core c = new Core();
			c.CompanyName = "";
			c.License = "";
		}


		[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
		public int DaysForEvaluation()
		{
			// FileDate throws FileNotFoundException when there is no file, and
			// InvalidDataException when the file's content or times do not hold up.
			DateTime evalDate = FileDate(FILE_FOR_EVAL);
			evalDate = evalDate.AddDays(EVALUATION_DURATION);

			TimeSpan span = evalDate.Subtract(DateTime.Now);

			// The +1 counts a partial last day: 20 days and 23 hours into the period the span is
			// one hour, Days is 0 and the result is 1.
			return span.Days + 1;
		}

		private CoreEnum CheckEvaluation(out int daysTillEnd)
		{
			try
			{
				daysTillEnd = DaysForEvaluation();
			}
			catch (FileNotFoundException)
			{
				// A missing file gives -1 and Failed. An InvalidDataException is not caught here;
				// Check's outer catch turns it into Failed.
				daysTillEnd = -1;
				return CoreEnum.Failed;
			}

			if (daysTillEnd <= 0)
			{
				return CoreEnum.OutOfDate; 
			}
			return CoreEnum.Fine;

		}

		private CoreEnum CheckTemp(out int daysTillEnd, bool checkTempFile, CoreEnum ok)
		{
			// A temporary code with no file yet is accepted with the full 30 days when
			// checkTempFile is false. When it is true, the missing file makes FileDate throw,
			// which gives Failed.
			if (!checkTempFile && !File.Exists(FULL_FILENAME_FOR_TEMP))
			{
				daysTillEnd = TEMP_LICENSE_DURATION;
				return ok;
			}

			DateTime tempDate;

			try
			{
				tempDate = FileDate(FILE_FOR_TEMP);
			}
			catch 
			{
				daysTillEnd = 0;
				return CoreEnum.Failed;
			}

			// Days left are truncated, so a file that is 10.3 days old gives 19.
			daysTillEnd = tempDate.AddDays(TEMP_LICENSE_DURATION).Subtract(DateTime.Now).Days;
			
			if (daysTillEnd < 0)
			{
				return CoreEnum.Failed;
			}
	
			return ok;

		}


		[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
		[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
		private DateTime FileDate(string filename)
		{

			DateTime dt = new DateTime(0);
			string f = PATH_FOR_FILES + filename;
			// Only the first eight bytes are used, read as an Int64 tick count.
			byte[] bytes = new byte[10];
	
			if(!File.Exists(f))
			{
				// Thrown before the try, so callers such as CheckEvaluation still see
				// FileNotFoundException and not InvalidDataException.
				throw new FileNotFoundException();
			}

			try
			{
				using (Stream file = new FileStream(f, FileMode.Open, FileAccess.Read))
				{
					file.Read(bytes, 0, 10);
				}

				long ticks = BitConverter.ToInt64(bytes, 0);
				dt = new DateTime(ticks);
			

				// A creation time later than now is rejected.
				if(File.GetCreationTime(f).Ticks > DateTime.Now.Ticks)
				{
					throw new InvalidDataException();
				}

				TimeSpan diff = File.GetCreationTime(f).Subtract(dt);
				// Creation time minus the stored ticks must be under two seconds, so the stored
				// date has to match when the file was created.
				if(diff.TotalSeconds >= 2)
				{
					throw new InvalidDataException();
				}
			}
			catch
			{
				// Every failure inside the try, including the checks above and read errors,
				// becomes InvalidDataException.
				throw new InvalidDataException();
			}
			return dt;
		}

		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		public string CompanyName 
		{
			[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
			[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
			get
			{
				if(IsAutoReg)
				{
					// In auto-registration mode the value comes from the environment and is null
					// if the variable is not set.
					return System.Environment.GetEnvironmentVariable("TM_COMPANY_NAME");
				}

				string result = string.Empty;
  
                // Key(false) returns null when neither registry key exists; the getter then
                // returns an empty string, and the setter below writes nothing.
                using (RegistryKey key = Key(false))
                {
                    if (key != null)
                    {
                        result = key.GetValue("Company") as string;
                        if (result == null)
                            result = string.Empty;
                    }
                }                
				return result;
			}

			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "value", Justification = "Used to match property value")]
			[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
			[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
			set
			{
				if(IsAutoReg)
				{
					System.Environment.SetEnvironmentVariable("TM_COMPANY_NAME", value);
					return;
				}

                using (RegistryKey key = Key(true))
                {
                    if (key != null)
                    {
                        key.SetValue("Company", value);
                    }
                }  
			}
		}

		[SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
		public string License
		{
			[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
			[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
			get
			{
				if(IsAutoReg)
				{
					// Same rules as CompanyName: the environment in auto-registration mode,
					// otherwise the registry, with an empty string when nothing is stored.
					return System.Environment.GetEnvironmentVariable("TM_LICENSE");
				}

				string result = string.Empty;

                using (RegistryKey key = Key(false))
                {
                    if (key != null)
                    {
                        result = key.GetValue("License") as string;
                        if (result == null)
                            result = string.Empty;
                    }
                }    
				return result;
			}

			[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "value", Justification = "Used to match property value")]
			[SecurityPermissionAttribute(SecurityAction.Demand, UnmanagedCode = true)]
			[SecurityPermission(SecurityAction.InheritanceDemand,  Execution=true)]
			set
			{
				if(IsAutoReg)
				{
					System.Environment.SetEnvironmentVariable("TM_LICENSE", value);
					return;
				}

                using (RegistryKey key = Key(true))
                {
                    if (key != null)
                    {
                        key.SetValue("License", value);
                    }
                }  
			}
		}

		private static RegistryKey Key(bool writable)
		{
			RegistryKey key = null;
			try
			{
				key = GetTypemockKey(writable);
			}
			catch(SecurityException)
			{
				// A registry SecurityException is replaced with one that names the key and says
				// whether reading or writing was refused.
				string action = writable ? "write to" : "read from";
				throw new SecurityException("You don't have permission to " + action
					+ Environment.NewLine + @"HKEY_LOCAL_MACHINE\Software\TypeMock\TypeMock.NET" + Environment.NewLine
					+ " Registry key. Please change the permission settings for this key");
			}
			return key;
		}

		
		internal static RegistryKey GetTypemockKey(bool writable)
		{
			// The Wow6432Node path is tried first, then the normal path; null is returned when
			// neither exists.
			RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\TypeMock\TypeMock.NET", writable);
			if (key == null)
			{
				return Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TypeMock\TypeMock.NET",writable);
			}
			else
			{
				return key;
			}
		}
	


		void Swap(char[] input, int from, int to)
		{
			// Swaps two entries in place; an index outside the array throws
			// IndexOutOfRangeException.
			char c = input[from];
			input[from] = input[to];
			input[to] = c;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Default value is preffered in every situation as it is the expected behavior of Typemock")]
		public bool VisualStudioWithLog
		{
			get
			{
				using(RegistryKey key = Key(false))
				{
					if(key != null)
					{
						try
						{
							string value = key.GetValue("VSLogLevel") as string;
							if(value != null)
							{
								// Any value other than "0" counts as enabled; the setter writes
								// "3" or "0".
								return (value != "0");
							}
						}
						finally
						{
						}
					}
				}
				return false;
			}
			set
			{
				using (RegistryKey key = Key(true))
				{
					if (key != null) key.SetValue("VSLogLevel", value ? "3" : "0");
				}
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Default value is preffered in every situation as it is the expected behavior of Typemock")]
		public string VisualStudioLog
		{
			get
			{
				using(RegistryKey key = Key(false))
				{
					if(key != null)
					{
						try
						{
							string value = key.GetValue("VSLogDir") as string;
							if(value != null)
							{
								return value;
							}
						}
						finally
						{
						}
					}
				}
				// With no stored folder, logs default to the folder of the executing assembly.
				return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			}
			set
			{
				using (RegistryKey key = Key(true))
				{
					if (key != null) key.SetValue("VSLogDir", value);
				}
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Default value is preffered in every situation as it is the expected behavior of Typemock")]
		public bool ShowLicensePopUp
		{
			get
			{
				if(IsAutoReg)
				{
					// In auto-registration mode the getter returns false without reading anything.
					return false;
				}

				using(RegistryKey key = Key(false))
				{
					if(key != null)
					{
						try
						{
							string value = key.GetValue("EnableLicensePopUp") as string;
							if(value != null)
							{
								// Only the exact text "Enable" turns the pop-up on; when no value
								// is stored, the default at the end is true.
								return (value == "Enable");
							}
						}
						finally
						{
						}
					}
				}
				return true;
			}
			set
			{
				if(IsAutoReg)
				{
					System.Environment.SetEnvironmentVariable("EnableLicensePopUp", value ? "Enable" : "Disable");
					return;
				}

				RegistryKey key = Key(true);
				key.SetValue("EnableLicensePopUp", value ? "Enable" : "Disable");
				key.Close();
			}
		}

		internal static bool IsSpecialLicense(string license)
		{
			// A standard five-group code is never special; otherwise the first group is
			// upper-cased, so "spnt" also matches.
			string[] arr = license.Split('-');
			if(arr.Length == 5)
			{
				return false;
			}
			return arr[0].ToUpper() == "SPNT";
		}

		internal static bool IsSpecialPackageEvaluationLicense(string license)
		{
			LicenseType t = GetLicenseType(license);
			// Both conditions must hold: an evaluation type and a non-zero PackgeEvaluation
			// registry value.
			if(t == LicenseType.EvaluationExtended || t == LicenseType.EvaluationTimed )
			{
				if(SharePointExtendedEvaluationFromRegistry)
				{
					return true;
				}
			}
			return false;
		}

		internal static string GetProductForSpecialLicense(string license)
		{
			if(license.Substring(0, 4) == "SPNT")
			{
				return "Isolator for SharePoint";
			}
			return "Typemock Isolator";
		}

		internal static string GetCompanyNameForSpecialLicense(string company, string product)
		{
			// A company that already contains a dot is returned unchanged; otherwise "Co" with
			// product "Abc" becomes "Co.ABC".
			if(company.Contains("."))
				return company;
			return company + '.' + product.ToUpper(CultureInfo.CurrentCulture);
		}

		internal static bool SharePointExtendedEvaluationFromRegistry
		{
			get
			{
				int val = 0;
				RegistryKey key = Core.GetTypemockKey(false);
				if(key != null)
				{
					// The value is read as an integer with default 0; the key is closed after
					// reading.
					val = (int)key.GetValue("PackgeEvaluation", 0);
					key.Close();
				}
				return val != 0;
			}
		}

		internal static bool IsInstallingMajorVersion()
		{
			Version current, installed;
			try
			{
				// If the registry version cannot be read or parsed, the catch treats the run as a
				// major install.
				current = Assembly.GetExecutingAssembly().GetName().Version;
				installed = new Version(Core.GetVersionFromRegistry());
			}
			catch
			{
				//if we couldn't read register - this is a major install 
				return true;
			}

			// Only major and minor are compared: 5.2 over 5.1 is major, while 5.1.9 over 5.1.0 is
			// not.
			if (current.Major > installed.Major)
			{
				return true;
			}
			else if (current.Major == installed.Major)
			{
				if (current.Minor > installed.Minor)
				{
					return true;
				}
			}

			return false;
		}

		public static bool IsReinstallingSameVersion()
		{
			// With no version registered, nothing is being reinstalled.
			string registered = Core.GetVersionFromRegistry();
			if (registered == null) return false;
			Version installed = new Version(registered);
			Version current = Assembly.GetExecutingAssembly().GetName().Version;
			installed = new Version(installed.Major, installed.Minor, installed.Build);
			current = new Version(current.Major, current.Minor, current.Build);

			if (installed.CompareTo(current) == 0)
				return true;

			return false;

		}
	}
}
