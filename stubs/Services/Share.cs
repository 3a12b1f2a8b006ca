// Stand-ins for the sharing plugins: the maker's ShareProvider (Runaway.Extensions.Social) and
// NativeShare. No share sheet here: a local file that exists is shared as the sheet would report
// it, and a missing file fails.
using System;
using System.IO;

namespace Runaway.Extensions.Social
{
    public enum SharePlatform
    {
        Twitter,
    }

    public enum ShareResult
    {
        Success,
        Cancelled,
        Failed,
    }

    public static class ShareProvider
    {
        public static void ShareLocalImage(SharePlatform platform, string filePath, string fileName, string url, string text, Action<ShareResult, string> onComplete)
        {
            if (!File.Exists(filePath))
            {
                onComplete?.Invoke(ShareResult.Failed, "File not found: " + filePath);
                return;
            }
            UnityEngine.Debug.Log($"[Share stand-in] {platform}: {fileName} ({filePath}) {text} {url}");
            onComplete?.Invoke(ShareResult.Success, "Shared to " + platform);
        }
    }
}

public static class NativeShare
{
    public static void Share(string body, string filePath, string url, string subject, string mimeType, bool chooser, string chooserText)
    {
        UnityEngine.Debug.Log($"[Share stand-in] share sheet: {(File.Exists(filePath) ? filePath : "(missing) " + filePath)} {mimeType} {subject} {body} {url}");
    }
}
