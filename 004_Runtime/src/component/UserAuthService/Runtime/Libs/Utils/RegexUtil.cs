/*
 * Checks phone numbers, email addresses and six-digit codes with anchored regular expressions, so
 * each pattern must match the whole input. The methods pass their own copies of the patterns, not
 * the constants, so a changed pattern has to be edited in both places.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
namespace BraroNia.Services.Accounts.Utils
{
	public static class RegexUtil
	{
		/// <summary>
		/// Eleven characters: a leading 1, one character from the bracket class, then nine digits,
		/// e.g. 13812345678.
		/// </summary>
		public const string PhoneNumberRegexCN = "^[1][0,1,2,3,4,5,6,7,8,9][0-9]{9}$";

		/// <summary>
		/// Matches either ten digits that start with 0 and a non-zero digit, e.g. 0912345678, or
		/// +84 followed by an optional space and an optional 0 before nine digits, e.g. "+84
		/// 912345678".
		/// </summary>
		public const string PhoneNumberRegexVN = "^(?:[0][1-9][0-9]{8}|\\+84\\s?[0]?[1-9][0-9]{8})$";

		public const string EmailRegex = "^([\\w-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$";

		public const string SixNumberRegex = "^[0-9]{6}$";

		public static bool IsChinaPhoneNumber(string phoneNumber)
		{
			return Regex.IsMatch(phoneNumber, "^[1][0,1,2,3,4,5,6,7,8,9][0-9]{9}$");
		}

		public static bool IsValidNationalPhoneNumber(string nationalNumber)
		{
			// Accepts a number that matches either the Vietnam pattern or the mainland China
			// pattern.
			return IsNationalPhoneNumber(nationalNumber) || IsChinaPhoneNumber(nationalNumber);
		}

		public static bool IsNationalPhoneNumber(string nationalNumber)
		{
			return Regex.IsMatch(nationalNumber, "^(?:[0][1-9][0-9]{8}|\\+84\\s?[0]?[1-9][0-9]{8})$");
		}

		public static bool IsVietnamPhoneNumber(string phoneNumber)
		{
			return Regex.IsMatch(phoneNumber, "^(?:[0][1-9][0-9]{8}|\\+84\\s?[0]?[1-9][0-9]{8})$");
		}

		public static bool IsEmail(string email)
		{
			return Regex.IsMatch(email, "^([\\w-\\.]+)@((\\[[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.)|(([\\w-]+\\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\\]?)$", RegexOptions.IgnoreCase);
		}

		public static bool IsSixNumber(string number)
		{
			// Exactly six digits 0-9: 123456 passes, while 12345 and 1234567 fail.
			return Regex.IsMatch(number, "^[0-9]{6}$");
		}

		public static string EmailToLowerCase(string email)
		{
			return email.ToLower();
		}

		public static bool ValidatePassword(string userInput, out string ErrorMessage)
        {
			ErrorMessage = string.Empty;
			return true;
		}

		private static void ValidateHasSpace(ref RegexOption option)
        {
			var specialPattern = "(" + @"^[A-Za-z0-9!@#$%^&*()(),.?"":{}|<>]+$" + ")";

			if (Regex.IsMatch(option.userInput, specialPattern))
			{
				option.userInput = Regex.Replace(option.userInput, specialPattern, "");
			}
		}

		private static void ValidateLength(ref RegexOption option)
        {
		}

		[StructLayout(LayoutKind.Auto)]
		private struct RegexOption
		{
			public string userInput;
			public string lengthPattern;
			public string maxlengthPattern;
			public bool isUseComplexPasswordCheck;
			public string lowerAndUpperPattern;
			public string numberPattern;
			public string specialPattern;
			public string includeNumberAndLetterPattern;
		}
	}
}
