/*
 * Exception types for IQRF communication: an abstract base, and a generic subclass that can carry
 * the response payload of type T. The message-only constructor leaves Response null.
 */
using System;
using Telnevia.Iqrf.Lib.DpaProtocol;

namespace Telnevia.Iqrf.Lib.Communication.Shared
{
    public abstract class IqrfCommException : Exception
    {
        public IqrfCommException() : base()
        {
        }

        public IqrfCommException(String message) : base(message)
        {
        }
    }

    public class IqrfCommRspException<T> : IqrfCommException
    {
        public Response<T> Response { get; set; }

        public IqrfCommRspException(Response<T> response)
        {
            this.Response = response;
        }

        public IqrfCommRspException(String message) : base(message)
        {
        }

    }
}
