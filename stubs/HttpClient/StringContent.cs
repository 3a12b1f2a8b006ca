// Replacement for CI.HttpClient's StringContent: a text request body in the given encoding and
// media type.
using System.Text;

namespace CI.HttpClient
{
    public class StringContent : IHttpContent
    {
        private readonly byte[] _bytes;

        public string ContentType { get; private set; }

        public StringContent(string content, Encoding encoding, string mediaType)
        {
            _bytes = encoding.GetBytes(content);
            ContentType = mediaType + "; charset=" + encoding.WebName;
        }

        public byte[] ReadAsByteArray()
        {
            return _bytes;
        }
    }
}
