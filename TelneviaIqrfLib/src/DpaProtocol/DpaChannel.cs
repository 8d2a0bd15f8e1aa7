/*
 * Holds the state of one registered channel: the interface that DpaFramePool.GetRsp writes
 * requests to and reads responses from. It also holds per-channel request and response instances,
 * which RegisterChannel fills with fresh objects.
 */
using System.Collections.Generic;

namespace Telnevia.Iqrf.Lib.DpaProtocol
{
    /// <summary>
    /// Pojedinacni kanal pro komunikciai s modulem
    /// </summary>
    public class DpaChannel
    {
        public Dictionary<System.Type, object> DpaCachedRequests { get { return this.m_DpaCachedRequests; } }
        public Dictionary<ResponseId, object> DpaCachedResponses { get { return this.m_DpaCachedResponses; } }
        public IIqrfChannel Channel { get; set; }

        private Dictionary<System.Type, object> m_DpaCachedRequests = new Dictionary<System.Type, object>();
        private Dictionary<ResponseId, object> m_DpaCachedResponses = new Dictionary<ResponseId, object>();
    }
}
