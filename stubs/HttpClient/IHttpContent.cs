// Replacement for CI.HttpClient's IHttpContent: a request body that HttpClient.Post sends.
namespace CI.HttpClient
{
    public interface IHttpContent
    {
        string ContentType { get; }
        byte[] ReadAsByteArray();
    }
}
