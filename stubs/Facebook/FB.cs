// Stand-in for the Facebook SDK (Facebook.Unity, Facebook's sign-in service), which cannot be
// reached here: Init succeeds, but nobody is ever signed in - every login ends cancelled, with no
// access token - and a Graph API call answers with no data.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return false; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            onInitComplete?.Invoke();
        }

        public static void ActivateApp() { }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            callback?.Invoke(new Result());
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            callback?.Invoke(new Result());
        }
    }

    public sealed class AccessToken
    {
        public static AccessToken CurrentAccessToken { get { return null; } }
        public string TokenString { get; private set; }
    }

    public interface IResult
    {
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult { }

    public interface IGraphResult : IResult { }

    sealed class Result : ILoginResult, IGraphResult
    {
        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
    }
}
