// Stand-in for the helper program that StartServiceBridge launches, which is not in this
// repository: it serves prediction and languageChanged requests from the word lists in Locale/.
using ServiceBridge.DataStructure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;

namespace ServiceBridge.Helper
{
    static class Program
    {
        // Arguments: guid, parent process id, data path, prohibit path, language, user path.
        static void Main(string[] args)
        {
            Process parent = Process.GetProcessById(int.Parse(args[1]));
            // Under Mono, WaitForExit returns at once for a process that isn't this one's child.
            new Thread(() =>
            {
                while (!parent.HasExited)
                    Thread.Sleep(500);
                Environment.Exit(0);
            }) { IsBackground = true }.Start();

            var json = new JavaScriptSerializer();
            string dataPath = args[2];
            string baseFolder = dataPath.Substring(0, dataPath.Length - DataPath(args[4]).Length);
            var prohibited = File.Exists(args[3])
                ? json.Deserialize<List<string>>(File.ReadAllText(args[3]))
                : new List<string>();

            // One server for the whole run: a queued client waits on it while another is served.
            using (var pipe = new NamedPipeServerStream("tmp-jalnetro.com.RWServices", PipeDirection.InOut))
            {
                while (true)
                {
                    pipe.WaitForConnection();
                    MessageData request = json.Deserialize<IPCMessage>(new StreamReader(pipe).ReadLine()).data;
                    Console.Error.WriteLine(request.function + " " + request.data);

                    var reply = new Data { function = request.function, results = new List<Result>() };
                    if (request.function == "prediction")
                        reply.results = File.ReadAllLines(Path.Combine(dataPath, "words.txt"))
                            .Where(w => w.StartsWith(request.data, StringComparison.OrdinalIgnoreCase) && !prohibited.Contains(w))
                            .Select(w => new Result { word = w }).ToList();
                    else if (request.function == "languageChanged")
                        dataPath = baseFolder + DataPath(request.data);
                    else
                        reply.error = "unknown function " + request.function;

                    new StreamWriter(pipe) { AutoFlush = true }.WriteLine(json.Serialize(new ServiceBridgeResponse { type = "data", data = reply }));
                    pipe.Disconnect();
                }
            }
        }

        static string DataPath(string language)
        {
            return Constants.DataPaths.ContainsKey(language) ? Constants.DataPaths[language] : Constants.DataPaths["default"];
        }
    }
}
