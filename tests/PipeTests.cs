/*
 * Serves the helper's pipe name from inside the test, one request per server. The tests control
 * the reply line and see the exact request line that ServiceBridgeMsg, SendDummyPredictionRequest
 * and CurrentLanguageChanged send, including the case where no server listens.
 */
using Newtonsoft.Json.Linq;
using ServiceBridge;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Xunit;

// Logic's events, settings and pipe name are shared, so no two tests run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServiceBridge.Tests
{
    public class PipeTests
    {
        public const string PipeName = "tmp-jalnetro.com.RWServices";

        /// <summary>
        /// Takes the pipe name over, then answers one request line with reply and hands back the
        /// request; disposing the server frees the name again.
        /// </summary>
        static Task<string> ServeOnce(string reply)
        {
            // The server is created before Task.Run so the name is already taken when the test's
            // client call starts; if it were created inside the task, the client could find no
            // server and get an empty reply.
            var server = new NamedPipeServerStream(PipeName, PipeDirection.InOut);
            return Task.Run(() =>
            {
                using (server)
                {
                    server.WaitForConnection();
                    string request = new StreamReader(server).ReadLine();
                    // AutoFlush pushes the reply out before the using block disposes the server.
                    new StreamWriter(server) { AutoFlush = true }.WriteLine(reply);
                    return request;
                }
            });
        }

        static string Served(Task<string> served)
        {
            // A bounded wait turns a client that never connects, which would leave
            // WaitForConnection blocked, into a failed assertion instead of a hung run.
            Assert.True(served.Wait(TimeSpan.FromSeconds(10)));
            return served.Result;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ServiceBridgeMsgReturnsTheReplyLineAndFiresEventsOnlyWhenAsked(bool withEvents)
        {
            var events = new List<string>();
            MessageSending onSending = () => events.Add("sending");
            MessageReceived onReceived = msg => events.Add("received " + msg);
            Logic.MessageSending += onSending;
            Logic.MessageReceived += onReceived;
            try
            {
                Task<string> served = ServeOnce("{\"reply\":1}");

                Assert.Equal("{\"reply\":1}", Logic.ServiceBridgeMsg("{\"request\":1}", withEvents));
                Assert.Equal("{\"request\":1}", Served(served));
            }
            finally
            {
                Logic.MessageSending -= onSending;
                Logic.MessageReceived -= onReceived;
            }

            // With events the order is sending, then received with the reply text; without them
            // neither handler runs.
            Assert.Equal(withEvents ? new[] { "sending", "received {\"reply\":1}" } : new string[0], events);
        }

        [Fact]
        public void ServiceBridgeMsgWithNoServerReturnsEmptyAndReportsIt()
        {
            // Opening and at once closing a server under the name leaves nothing listening, so the
            // call below finds no server.
            new NamedPipeServerStream(PipeName, PipeDirection.InOut).Dispose();
            var received = new List<string>();
            MessageReceived onReceived = msg => received.Add(msg);
            Logic.MessageReceived += onReceived;
            try
            {
                Assert.Equal("", Logic.ServiceBridgeMsg("{}"));
            }
            finally
            {
                Logic.MessageReceived -= onReceived;
            }

            // MessageReceived still fires on failure, carrying the empty string that
            // ServiceBridgeMsg returned.
            Assert.Equal(new[] { "" }, received);
        }

        [Fact]
        public void SendDummyPredictionRequestAsksForADummyPrediction()
        {
            Task<string> served = ServeOnce("{}");

            Logic.SendDummyPredictionRequest();

            // The function name and its argument sit under the request's data object.
            JToken data = JObject.Parse(Served(served))["data"];
            Assert.Equal("prediction", (string)data["function"]);
            Assert.Equal("dummy", (string)data["data"]);
        }

        [Fact]
        public void CurrentLanguageChangedSendsTheNewCulture()
        {
            Task<string> served = ServeOnce("{}");

            Logic.CurrentLanguageChanged("fr");

            JToken data = JObject.Parse(Served(served))["data"];
            Assert.Equal("languageChanged", (string)data["function"]);
            Assert.Equal("fr", (string)data["data"]);
        }
    }
}
