/*
 * Talks to a separate helper process over a local named pipe: it starts the helper when no process
 * of that name runs, builds JSON requests, sends one line and reads one line back, and turns
 * dictionary replies from HTML into plain-text entries. Requests come from
 * CreateJSonRequestMessageString and go through ServiceBridgeMsg, whose reply string can be passed
 * to CleanDictionaryResponse. ServiceBridgeMsg raises MessageSending and MessageReceived; the
 * prediction events are raised only through their public On methods. The language is read from
 * ApplicationSettings on every call rather than stored.
 */
using Newtonsoft.Json;
using ServiceBridge.DataStructure;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace ServiceBridge
{
    /// <summary>
    /// Handlers get the raw reply line, or an empty string when the pipe exchange fails.
    /// </summary>
    public delegate void MessageReceived(string msg);
    public delegate void MessageSending();
    public delegate void PredictionMessageConverted(List<string> predictions);
    public delegate void PredicitonCleared(List<string> clearPred);
    public delegate void PredictionChange(List<string> pred);

    public static class Logic
    {
        public static event MessageReceived MessageReceived;
        public static void OnMessageReceived(string msg)
        {
            MessageReceived?.Invoke(msg);
        }

        public static event MessageSending MessageSending;
        public static void OnMessageSending()
        {
            MessageSending?.Invoke();
        }

        public static event PredictionMessageConverted PredictionMessageConverted;
        public static void OnPredictionMessageConverted(List<string> predictions)
        {
            PredictionMessageConverted?.Invoke(predictions);
        }

        public static event PredicitonCleared PredicitonCleared;
        public static void OnPredicitonCleared(List<string> predictions)
        {
            PredicitonCleared?.Invoke(predictions);
        }
        
        public static event PredictionChange PredictionChange;
        public static void OnPredictionChange(List<string> predictions)
        {
            PredictionChange?.Invoke(predictions);
        }

        /// <summary>
        /// Returns the processes found before any launch, so an empty array means a helper was just
        /// started and the array holds none of it. The helper gets six space-separated arguments:
        /// the identifier, this process's id, the data folder, the prohibit file path, the language
        /// code and the user path; the paths are quoted so spaces in them don't split arguments.
        /// </summary>
        public static Process[] StartServiceBridge()
        {
            Process[] prog = Process.GetProcessesByName(Constants.ServiceBridge);
            if (prog.Count() == 0)
            {
                string progPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constants.ServiceBridgeLocation);

                
                string data = string.Empty;
                // An unlisted language such as "de" falls back to the "default" entry.
                if(Constants.DataPaths.ContainsKey(ApplicationSettings.Instance.AppBar.Language)) {
                    data = Constants.DataPaths[ApplicationSettings.Instance.AppBar.Language];
                } else {
                    data = Constants.DataPaths["default"];
                }

                string dataPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, data);

                string prohibitPath = System.IO.Path.Combine(ApplicationSettings.Instance.CurrentPath.AdminPath,Constants.ProhibitFileName);
                
                int currentProcessId = Process.GetCurrentProcess().Id;

                string progArgs = string.Format("{0} {1} \"{2}\" \"{3}\" {4} \"{5}\"", Constants.ServiceBrigdeGuid, currentProcessId, dataPath, prohibitPath, ApplicationSettings.Instance.AppBar.Language, ApplicationSettings.Instance.CurrentPath.UserPath);



                // Does not wait for the helper to start listening, so a request sent right away
                // can miss the one-second connect timeout and come back empty.
                Process.Start(progPath, progArgs);
            }
            return prog;
        }

        /// <summary>
        /// Runs on a thread-pool task and drops the reply, so the caller never blocks on the pipe.
        /// </summary>
        public static void SendDummyPredictionRequest()
        {
            string request = CreateJSonRequestMessageString("dummy", "prediction");
            Task.Run(() =>
            {
                ServiceBridgeMsg(request);
            });
        }

        /// <summary>
        /// Opens a new connection per call, writes msg as one line and returns the first reply
        /// line. Any failure, including no server within one second, raises MessageReceived with an
        /// empty string even when withEvents is false, and returns an empty string, so an empty
        /// result covers both failure and an empty reply.
        /// </summary>
        public static string ServiceBridgeMsg(string msg, bool withEvents = false)
        {
            try
            {
                // Server name "." means the local machine.
                using (var pipe = new NamedPipeClientStream(".", "tmp-jalnetro.com.RWServices", PipeDirection.InOut))
                {
                    pipe.Connect(1000); // 1 second until timeout will occur
                    using (var sw = new StreamWriter(pipe))
                    {
                        if(withEvents)                             
                            OnMessageSending();
                        // Flushes each write so the request reaches the helper before this side
                        // waits for the reply.
                        sw.AutoFlush = true;
                        sw.WriteLine(msg);
                        // On Windows, waits until the helper has read the request before this side
                        // starts reading its reply; elsewhere the call is not supported and the
                        // ReadLine below already waits for the reply.
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                            pipe.WaitForPipeDrain();
                        // ReadLine returns null if the helper closes the pipe without sending a
                        // line; this reader is closed when the writer's disposal closes the pipe.
                        String retVal = new StreamReader(pipe).ReadLine();
                        if (withEvents)
                            OnMessageReceived(retVal);
                        return retVal;
                    }
                }
            }
            catch (Exception)
            {
                OnMessageReceived(string.Empty);
                return string.Empty;
            }
        }

        /// <summary>
        /// Parses the reply, rewrites each definition as plain text, then flattens the results so
        /// every line of every definition becomes its own Result. The returned object keeps only
        /// definitions: type, function, error and word are dropped. Throws if the JSON lacks
        /// data.results.
        /// </summary>
        public static ServiceBridgeResponse CleanDictionaryResponse(string resp)
        {
            ServiceBridgeResponse data = JsonConvert.DeserializeObject<ServiceBridgeResponse>(resp);

            // The lazy .+? stops at the first "span>", so only the homograph span is removed;
            // numbered sense spans are removed up to the first space after them.
            string patternHomo = "(<span class=\"thd_es_homographRef\">).+?(span>)";
            string patternSynonym = "(<span class=\"thd_es_se2_num\">).+?[ ]";
            // Each opening sense, definition or label tag becomes a line break, which later drives
            // the split.
            string patternExplanation = "(<span class=\"thd_es_se1\">)|(<span class=\"thd_es_df\">)|(<span class=\"thd_es_l\">)|(<span class=\"thd_es_se2_num\">)";
            //Remove remaining HTML
            string patternHTML = "<[^>]*>";

            Regex rgxHomo = new Regex(patternHomo);
            Regex rgxSynonym = new Regex(patternSynonym);
            Regex rgxExplainTag = new Regex(patternExplanation);
            Regex rgxHTML = new Regex(patternHTML);


            for (int i = 0; i < data.data.results.Count; i++)
            {
                string definitionWithNoHTML = data.data.results[i].definition;
                //First decode HTML escape characters
                definitionWithNoHTML = HttpUtility.HtmlDecode(definitionWithNoHTML);
                // Order matters: specific spans go before tags turn into line breaks, and generic
                // tag removal comes last, or the tag text would already be gone.
                definitionWithNoHTML = rgxHomo.Replace(definitionWithNoHTML, "");
                definitionWithNoHTML = rgxSynonym.Replace(definitionWithNoHTML, "");
                definitionWithNoHTML = rgxExplainTag.Replace(definitionWithNoHTML, "\n");
                definitionWithNoHTML = rgxHTML.Replace(definitionWithNoHTML, "");
                //Turn double spaces into single ones
                definitionWithNoHTML = definitionWithNoHTML.Replace("  ", " ");
                // One pass turns three spaces into two, not one.
                data.data.results[i].definition = definitionWithNoHTML;
            }

            //Now split on the newlines
            ServiceBridgeResponse singleExplanationServiceBridgeResponse = new ServiceBridgeResponse() { data = new Data() { results = new List<Result>() } };
            for (int i = 0; i < data.data.results.Count; i++)
            {
                // A definition that starts with a sense tag begins with "\n", so "\nsmall\nlittle"
                // yields "", "small" and "little", including an empty entry.
                string[] theNewLines = data.data.results[i].definition.Split('\n');
                foreach (string newExplanation in theNewLines)
                    singleExplanationServiceBridgeResponse.data.results.Add(new Result() { definition = newExplanation });
            }
            return singleExplanationServiceBridgeResponse;
        }

        /// <summary>
        /// Example: ("dummy", "prediction") serializes to type "data" with data.function
        /// "prediction" and data.data "dummy", and culture set to the current language at both
        /// levels.
        /// </summary>
        public static string CreateJSonRequestMessageString(string data, string function, string additionalData = "")
        {
            return JsonConvert.SerializeObject(new IPCMessage()
            {
                type = "data",
                culture = ApplicationSettings.Instance.AppBar.Language,
                data = new MessageData()
                {
                    function = function,
                    data = data,
                    culture = ApplicationSettings.Instance.AppBar.Language,
                    additionalData = additionalData
                },
                additionalData = additionalData
            });
        }

        /// <summary>
        /// Sends on the caller's thread, so it can block for the one-second connect timeout plus
        /// the wait for a reply; the reply is discarded.
        /// </summary>
        public static void CurrentLanguageChanged(string culture)
        {
            ServiceBridgeMsg(CreateJSonRequestMessageString(culture, "languageChanged"));
        }
    }
}
