
/// <summary>
/// Shows a localized alert for verbose REST errors only, using the message keyed by the API error
/// code, or a generic key when that is absent.
/// </summary>
public static class AccountAPIError {
    public static void HandleError(RESTHub.RESTError e) {
        if (e.verbose) {
            var key = "account_error_" + e.apiErrorCode;
            if (!LocalizationService.Exist(key)) {
                key = "account_error_generic";
            }
            var message = LocalizationService.Get(key, "There is a problem with the server, please try again. (Error Code: " + e.apiErrorCode + ")", "code", e.apiErrorCode.ToString());
            AppDialog.Ok(message);
        }
    }
}
