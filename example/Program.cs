/*
 * Sets the language, admin and user folders from the first three arguments before
 * StartServiceBridge runs, and attaches console handlers to three of Logic's events. It then sends
 * each later argument as a prediction prefix and raises PredictionMessageConverted with the words
 * of each reply.
 */
using Newtonsoft.Json;
using ServiceBridge.DataStructure;
using System;
using System.Linq;

namespace ServiceBridge.Example
{
    static class Program
    {
        // Example.exe <language> <admin folder> <user folder> <prefix>...
        static void Main(string[] args)
        {
            ApplicationSettings.Instance.AppBar.Language = args[0];
            ApplicationSettings.Instance.CurrentPath.AdminPath = args[1];
            ApplicationSettings.Instance.CurrentPath.UserPath = args[2];
            Logic.MessageSending += () => Console.WriteLine("sending");
            Logic.MessageReceived += msg => Console.WriteLine("received: " + msg);
            Logic.PredictionMessageConverted += words => Console.WriteLine("predictions: " + string.Join(", ", words));

            Logic.StartServiceBridge();
            Logic.SendDummyPredictionRequest();
            foreach (string prefix in args.Skip(3))
            {
                string reply = Logic.ServiceBridgeMsg(Logic.CreateJSonRequestMessageString(prefix, "prediction"), true);
                // An empty reply comes back when no server answers; JsonConvert would turn it into
                // null, and response.data would then throw.
                if (reply == string.Empty)
                    continue;
                var response = JsonConvert.DeserializeObject<ServiceBridgeResponse>(reply);
                Logic.OnPredictionMessageConverted(response.data.results.Select(r => r.word).ToList());
            }
        }
    }
}
