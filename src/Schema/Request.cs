using System.Threading;

namespace teltaVik.Schema
{
    /// <summary>
    ///   Anfrage an den SchemaRequestHandler (Make im Panel, Take im Handler)
    /// </summary>
    public class Request
    {
        private int m_request = (int)RequestId.None;

        public RequestId Take()
        {
            return (RequestId)Interlocked.Exchange(ref m_request, (int)RequestId.None);
        }

        public void Make(RequestId request)
        {
            Interlocked.Exchange(ref m_request, (int)request);
        }
    }
}
