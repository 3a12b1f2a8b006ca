// Replacement for CI.HttpClient's HttpCompletionOption: when a response callback runs. The replacement
// reads the whole body before calling back.
namespace CI.HttpClient
{
    public enum HttpCompletionOption
    {
        ResponseContentRead,
    }
}
