/*
 * Checks sign-up and login input against local rules and returns the first failing rule's
 * localized message. The WithAlert variants show that message in an Ok dialog and return false.
 * Display name is checked before email, and email before password, so each call yields at most one
 * message.
 */
using System.Text.RegularExpressions;

public static class AccountValidation {

	public const int MIN_DISPLAYNAME_CHARS = 4;
	public const int MIN_PASSWORD_CHARS = 8;
	public const int MAX_PASSWORD_CHARS = 24;

    private const string EMAIL_REGEX = @"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])?@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$";

    public static bool ValidateEmailPasswordWithAlert(string email, string password) {
    	string message;
		if (!ValidateEmailPassword(email, password, out message)) {
			AppDialog.Ok(message);
			return false;
		}
		return true;
    }

	public static bool ValidateWithAlert(string displayName, string email, string password) {
		string message;
		if (!Validate(displayName, email, password, out message)) {
			AppDialog.Ok(message);
			return false;
		}
		return true;
	}

	public static bool ValidateDisplayNameWithAlert(string displayName) {
		string message;
		if (!ValidateDisplayName(displayName, out message)) {
			AppDialog.Ok(message);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Stops on a bad display name, so email and password are checked only when the name passes.
	/// </summary>
	public static bool Validate(string displayName, string email, string password, out string errorMessage) {
		if (!ValidateDisplayName(displayName, out errorMessage)) {
			return false;
		}
		return ValidateEmailPassword(email, password, out errorMessage);
	}

	public static bool ValidateDisplayName(string displayName, out string errorMessage) {
		if (string.IsNullOrEmpty(displayName)) {
			errorMessage = LocalizationService.Get("loginscene_validate_emptydisplayname", "Please enter nickname");
			return false;
		}
		if (displayName.Length < MIN_DISPLAYNAME_CHARS) {
			// The minimum goes both into the fallback text and in as the value for the minimum
			// placeholder.
			errorMessage = LocalizationService.Get("loginscene_validate_displaynametooshort", "Nickname is too short (at least " + MIN_DISPLAYNAME_CHARS + " characters", "minimum", MIN_DISPLAYNAME_CHARS.ToString());
			return false;
		}
		errorMessage = null;
		return true;
	}

	public static bool ValidateEmailPassword(string email, string password, out string errorMessage) {
		if (string.IsNullOrEmpty(email)) {
			errorMessage = LocalizationService.Get("loginscene_validate_emptyemail", "Please enter email");
			return false;
		}
		// The pattern needs alphanumeric ends on the local part, one or more dotted domain labels,
		// and a final top-level part of two to nine letters.
		if (!Regex.IsMatch(email, EMAIL_REGEX)) {
			errorMessage = LocalizationService.Get("loginscene_validate_wrongemailformat", "Invalid email");
			return false;
		}
		if (string.IsNullOrEmpty(password)) {
			errorMessage = LocalizationService.Get("loginscene_validate_emptypassword", "Please enter password");
			return false;
		}
		if (password.Length < MIN_PASSWORD_CHARS) {
			errorMessage = LocalizationService.Get("loginscene_validate_passwordtooshort", "Password is too short (at least " + MIN_PASSWORD_CHARS + " characters", "minimum", MIN_PASSWORD_CHARS.ToString());
			return false;
		}
		// Success leaves the out message null.
		errorMessage = null;
		return true;
	}
}
