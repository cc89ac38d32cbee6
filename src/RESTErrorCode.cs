/// <summary>
/// Why a REST call failed on the way (RESTHub.RESTError.systemErrorCode), as opposed to an error
/// the API answered with.
/// </summary>
public enum RESTErrorCode
{
    NotOk,          // the server answered, but the response was not a success
    Unreachable,    // the request did not get through (network error)
    Timeout,
    Aborted
}
