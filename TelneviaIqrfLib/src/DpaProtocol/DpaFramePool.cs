using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Telnevia.Iqrf.Lib.Shared;

namespace Telnevia.Iqrf.Lib.DpaProtocol
{
    /// <summary>
    /// Pro kazdy request je v poolu jedna pre-alokovana instance 
    /// </summary>
    public static class DpaFramePool
    {

        private static readonly Dictionary<System.Type, object> DpaCachedRequests;      //< dictionary of all requests
        private static readonly Dictionary<ResponseId, object> DpaCachedResponses;      //< dictionary of all responses

        private static readonly List<DpaChannel> DpaChannelPool;                        //< seznam IQRF kanalu

        /// <summary>
        /// Staticky konstruktor
        /// </summary>
        static DpaFramePool()
        {
            //Uloz do hashtable vsechny classy definovane v aktualni assembly.
            DpaCachedRequests = new Dictionary<System.Type, object>();
            // Filled once by reflection; a duplicate RspFrameType pair makes Add throw and fails
            // the type initializer.
            DpaCachedResponses = new Dictionary<ResponseId, object>();
            DpaChannelPool = new List<DpaChannel>();

            //Vytvoreni template instanci vsech registrovanych requestu a responsu
            var dpaClasses = typeof(RequestBase).GetTypeInfo().Assembly.GetTypes().Where(p => p.GetTypeInfo().IsClass);

            foreach (var dpaClass in dpaClasses)
            {
                // Only sealed RequestBase subclasses are cached, so base classes such as
                // FrcReqBase and the sealed requests never collide.
                if (dpaClass.GetTypeInfo().IsSubclassOf(typeof(RequestBase)) && dpaClass.GetTypeInfo().IsSealed)
                {
                    // Each cached type needs a public parameterless constructor, or Activator
                    // throws.
                    DpaCachedRequests.Add(dpaClass, Activator.CreateInstance(dpaClass));
                }
                else
                {
                    var rspFrameType = dpaClass.GetTypeInfo().GetCustomAttribute(typeof(RspFrameType)) as RspFrameType;
                    if (rspFrameType != null)
                    {
                        DpaCachedResponses.Add(rspFrameType.ResponseParams, Activator.CreateInstance(dpaClass));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the channel's index in the pool, which is the id that GetRsp expects. Ids are
        /// never reused or removed.
        /// </summary>
        public static int RegisterChannel(IIqrfChannel channel)
        {
            var newDpaChannel = new DpaChannel(); //< the channel instance

            //< request registration
            foreach (var key in DpaCachedRequests.Keys)
            {
                newDpaChannel.DpaCachedRequests.Add(key, Activator.CreateInstance(key));
            }

            //< response registration
            foreach (var item in DpaCachedResponses)
            {
                // Makes a fresh instance of each response type rather than reusing the shared
                // template.
                newDpaChannel.DpaCachedResponses.Add(item.Key, Activator.CreateInstance(item.Value.GetType()));
            }

            newDpaChannel.Channel = channel;        //< set the chennel interface

            DpaChannelPool.Add(newDpaChannel);      //< save the channel
            return DpaChannelPool.Count - 1;        //< return the channel id 
        }

        /// <summary>
        /// Deserializuje buffer do pre-alokovane instance response
        /// </summary>
        /// <param name="buffer">Buffer s prijatym frame</param>
        public static Response<T> GetResponseInstance<T>(byte[] buffer)
        {
            //< deserializace prichoziho bufferu do ResponseBase, overeni CMD
            var rsp = ProtocolSerializer.Deserialize<ResponseBase>(buffer, 0);

            //Pokud je DpaError != 0, hod exception
            if (rsp.DpaError != DpaErrors.StatusNoError)
            {
                throw new ArgumentException("Response error : " + rsp.DpaError);
            }

            //Over, ze je command je response
            if ((rsp.CommandNumber & 0x80) != 0x80)
            {
                throw new ArgumentException("No response flag in command  filed (commandNo<0x80) : " + rsp.CommandNumber);
            }

            // Clears the response bit so the command number matches the request's RspFrameType
            // key. For example, 0x82 becomes 2.
            rsp.CommandNumber ^= 0x80;

            //< get cached response object
            var result = DpaCachedResponses[new ResponseId { CommandNumber = rsp.CommandNumber, Peripheral = rsp.PeripheralNumber }];

            //Zbytek payload deserializuj do kopie instance rsp
            ProtocolSerializer.Deserialize(buffer, 0, result);

            if (result is T)
            {
                return new Response<T> { Base = rsp, Payload = (T)result };
            }

            // When T does not match the registered class, the caller gets a default Payload rather
            // than an exception.
            return new Response<T> { Base = rsp, Payload = default(T) };
        }
    
        /// <summary>
        /// Returns the shared instance, so changes made to it carry over to every later use.
        /// </summary>
        public static T GetRequestInstance<T>() where T : RequestBase
        {
            var req = DpaCachedRequests[typeof(T)];

            if (req is T)
            {
                return (T)req;
            }

            return default(T);
        }

        /// <summary>
        /// Sends on the given channel but uses the global request instance, not the channel's own
        /// copy. setParamAction runs before every write, so leftover values otherwise persist.
        /// </summary>
        public static Response<TRsp> GetRsp<TReq, TRsp>(int channelId, Action<TReq> setParamAction = null) where TReq : RequestBase
        {
            var req = DpaCachedRequests[typeof(TReq)];

            //< if there is need to set request parameters
            if (setParamAction != null)
            {
                setParamAction((TReq)req);
            }

            var channel = DpaFramePool.DpaChannelPool[channelId].Channel;       //< get the channel
            channel.WriteRequest((TReq)req);                                   //< write the request 
            return channel.ReadResponse<TRsp>();                                //< return the response
        }

    }
}
