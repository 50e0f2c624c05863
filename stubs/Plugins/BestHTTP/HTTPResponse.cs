// Stand-in for BestHTTP's HTTPResponse: the status code and the whole body of a finished request.
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        private string dataAsText;

        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data;
        }

        public int StatusCode { get; }

        /// <summary>
        /// A 2xx status, or 304 (not modified).
        /// </summary>
        public bool IsSuccess
        {
            get { return (StatusCode >= 200 && StatusCode < 300) || StatusCode == 304; }
        }

        public byte[] Data { get; }

        /// <summary>
        /// The body decoded as UTF-8.
        /// </summary>
        public string DataAsText
        {
            get
            {
                if (dataAsText == null)
                    dataAsText = Data == null ? string.Empty : Encoding.UTF8.GetString(Data);

                return dataAsText;
            }
        }
    }
}
