// Replacement for the BGC library's web request results.
using LightJson;
using LightJson.Serialization;
using UnityEngine.Networking;

namespace BGC.Web
{
    public class WebRequestResponse
    {
        public UnityWebRequest.Result Result { get; }
        public long StatusCode { get; }
        /// <summary>Null on success.</summary>
        public string Error { get; }

        public WebRequestResponse(UnityWebRequest.Result result, long statusCode, string error)
        {
            Result = result;
            StatusCode = statusCode;
            Error = error;
        }
    }

    /// <summary>A response with the body that came back.</summary>
    public class WebRequestResponseWithHandler : WebRequestResponse
    {
        private readonly string downloadText;

        public JsonValue DownloadAsJsonValue => JsonReader.Parse(downloadText);

        public WebRequestResponseWithHandler(UnityWebRequest.Result result, long statusCode, string error, string downloadText)
            : base(result, statusCode, error)
        {
            this.downloadText = downloadText;
        }
    }
}
