/*
 * Plain property bags that Newtonsoft.Json maps to and from the single-line JSON messages
 * exchanged over the pipe; the lowercase property names match the JSON keys. IPCMessage wrapping
 * MessageData is the shape CreateJSonRequestMessageString sends, and ServiceBridgeResponse
 * wrapping Data and its Result list is the shape CleanDictionaryResponse reads replies into.
 */
using System.Collections.Generic;

namespace ServiceBridge.DataStructure
{
    public class Data
    {
        public List<Result> results { get; set; }
        public string function { get; set; }
        public string error { get; set; }

    }

    

    public class IPCMessage
    {
        public string type { get; set; }

        public string culture { get; set; }
        /// <summary>
        /// The request builder fills culture and additionalData at both levels with the same
        /// values.
        /// </summary>
        public MessageData data { get; set; }
        public string additionalData { get; set; }
    }

    public class Result
    {
        public string word { get; set; }
        /// <summary>
        /// Arrives as HTML markup; CleanDictionaryResponse replaces it with plain text, one sense
        /// per Result.
        /// </summary>
        public string definition { get; set; }
    }

    public class ServiceBridgeRequest
    {
        public string type { get; set; }
        public Request data { get; set; }
    }

    public class Request
    {
        public string function { get; set; }
        public string data { get; set; }
    }

    public class ServiceBridgeResponse
    {
        public string type { get; set; }
        public Data data { get; set; }
    }

    public class MessageData
    {
        public string function { get; set; }
        public string data { get; set; }
        public string culture { get; set; }
        public string additionalData { get; set; }
    }
}
