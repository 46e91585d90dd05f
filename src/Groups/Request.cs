using System.Threading;

namespace teltaVik.Groups
{
    /// <summary>
    ///   A request for execution of the GroupsRequestHandler arrives in 
    ///   the form of a Request object passed to the Execute method.
    /// </summary>
    public class Request
    {
        /// <summary>
        ///   Store request id as integer so we can use 
        ///   the interlocked Exchange operation to access 
        ///   and update it.
        /// </summary>
        int m_request
          = (int)RequestId.None;

        /// <summary>
        ///  Return the latest unserviced request, and 
        ///  reset it to none.
        /// </summary>
        public RequestId Take()
        {
            return (RequestId)Interlocked.Exchange(
              ref m_request,
              (int)RequestId.None);
        }

        /// <summary>
        ///  Set the given request for future execution.
        /// </summary>
        public void Make(RequestId request)
        {
          Interlocked.Exchange(
            ref m_request,
            (int)request);
        }
    }
}
