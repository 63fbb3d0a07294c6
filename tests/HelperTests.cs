/*
 * Starts the helper through StartServiceBridge and checks its predictions, and checks that
 * StartServiceBridge returns a process already running under the helper's executable name.
 */
using Newtonsoft.Json;
using ServiceBridge;
using ServiceBridge.DataStructure;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ServiceBridge.Tests
{
    /// <summary>
    /// Runs the helper's stand-in that the build placed at THSB/; a helper started here exits once
    /// the test run has ended.
    /// </summary>
    public class HelperTests
    {
        static string Folder(string name)
        {
            return Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name)).FullName;
        }

        [Fact]
        public void StartedHelperPredictsFromTheDefaultListLessTheProhibitedWords()
        {
            string admin = Folder("admin");
            // The prohibit file is a JSON array of words that the helper leaves out of its
            // replies.
            File.WriteAllText(Path.Combine(admin, Constants.ProhibitFileName), "[\"casa\"]");
            ApplicationSettings.Instance.AppBar.Language = "de";
            ApplicationSettings.Instance.CurrentPath.AdminPath = admin;
            ApplicationSettings.Instance.CurrentPath.UserPath = Folder("user");

            Assert.Empty(Logic.StartServiceBridge());

            string request = Logic.CreateJSonRequestMessageString("CA", "prediction");
            string reply = "";
            // ServiceBridgeMsg returns an empty string when no server answers, and the new helper
            // may not have opened its pipe yet, so the request is tried up to ten times.
            for (int i = 0; i < 10 && reply == ""; i++)
                reply = Logic.ServiceBridgeMsg(request);
            var words = JsonConvert.DeserializeObject<ServiceBridgeResponse>(reply).data.results.Select(r => r.word);
            // CA matches regardless of case, and casa also starts with CA but is removed by the
            // prohibit file.
            Assert.Equal(new[] { "camino", "carta" }, words);
        }

        [Fact]
        public void StartServiceBridgeReturnsTheRunningHelper()
        {
            string copy = Path.Combine(Folder("running"), Constants.ServiceBridge);
            // A copy of sleep named like the helper gives StartServiceBridge a running process to
            // find.
            File.Copy("/bin/sleep", copy, true);
            using (Process running = Process.Start(new ProcessStartInfo(copy, "60") { UseShellExecute = false }))
            {
                try
                {
                    Assert.Equal(new[] { running.Id }, Logic.StartServiceBridge().Select(p => p.Id));
                }
                finally
                {
                    // This runs in finally so the 60-second sleep ends even when the assertion
                    // fails.
                    running.Kill();
                    running.WaitForExit();
                }
            }
        }
    }
}
