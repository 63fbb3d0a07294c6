/*
 * Checks the JSON that CreateJSonRequestMessageString builds, how CleanDictionaryResponse turns
 * HTML definitions into plain text, and that the three prediction event raisers pass their list to
 * subscribers unchanged.
 */
using Newtonsoft.Json.Linq;
using ServiceBridge;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ServiceBridge.Tests
{
    public class MessageTests
    {
        [Fact]
        public void RequestCarriesFunctionDataCultureAndAdditionalDataAtBothLevels()
        {
            // The culture in the request comes from the shared AppBar.Language, so the test sets
            // it rather than relying on a value left by another test.
            ApplicationSettings.Instance.AppBar.Language = "fr";

            JObject request = JObject.Parse(Logic.CreateJSonRequestMessageString("mai", "prediction", "extra"));

            Assert.Equal("data", (string)request["type"]);
            Assert.Equal("fr", (string)request["culture"]);
            Assert.Equal("extra", (string)request["additionalData"]);
            Assert.Equal("prediction", (string)request["data"]["function"]);
            Assert.Equal("mai", (string)request["data"]["data"]);
            Assert.Equal("fr", (string)request["data"]["culture"]);
            Assert.Equal("extra", (string)request["data"]["additionalData"]);
        }

        [Fact]
        public void CleanDictionaryResponseSplitsExplanationsAndStripsHtml()
        {
            // Three spans give three results: the homograph reference becomes an empty definition,
            // the se1 span loses its b tags and has &amp; decoded to give edificio & hogar, and
            // the df span drops its 2. sense number and collapses the double space to give familia
            // numerosa.
            string definition = "<span class=\"thd_es_homographRef\">casa<sup>2</sup></span>"
                + "<span class=\"thd_es_se1\"><b>edificio</b> &amp; hogar</span>"
                + "<span class=\"thd_es_df\"><span class=\"thd_es_se2_num\">2. </span>familia  numerosa</span>";
            string reply = new JObject
            {
                ["type"] = "data",
                ["data"] = new JObject
                {
                    ["function"] = "dictionary",
                    ["results"] = new JArray(new JObject { ["word"] = "casa", ["definition"] = definition })
                }
            }.ToString();

            var cleaned = Logic.CleanDictionaryResponse(reply);

            Assert.Equal(new[] { "", "edificio & hogar", "familia numerosa" }, cleaned.data.results.Select(r => r.definition));
            // Only definitions are carried into the cleaned response, so word, type and function
            // all stay null.
            Assert.All(cleaned.data.results, r => Assert.Null(r.word));
            Assert.Null(cleaned.type);
            Assert.Null(cleaned.data.function);
        }

        [Fact]
        public void PredictionEventsHandTheirListToSubscribers()
        {
            // Distinct lists let Assert.Same show that each raiser passed its own argument and not
            // a copy.
            List<string> converted = null, cleared = null, changed = null;
            PredictionMessageConverted onConverted = p => converted = p;
            PredicitonCleared onCleared = p => cleared = p;
            PredictionChange onChanged = p => changed = p;
            Logic.PredictionMessageConverted += onConverted;
            Logic.PredicitonCleared += onCleared;
            Logic.PredictionChange += onChanged;
            var lists = new[] { new List<string> { "a" }, new List<string> { "b" }, new List<string> { "c" } };
            try
            {
                Logic.OnPredictionMessageConverted(lists[0]);
                Logic.OnPredicitonCleared(lists[1]);
                Logic.OnPredictionChange(lists[2]);
            }
            finally
            {
                // Logic's events are static, so the handlers are removed in finally to keep them
                // from firing in later tests.
                Logic.PredictionMessageConverted -= onConverted;
                Logic.PredicitonCleared -= onCleared;
                Logic.PredictionChange -= onChanged;
            }

            Assert.Same(lists[0], converted);
            Assert.Same(lists[1], cleared);
            Assert.Same(lists[2], changed);
        }
    }
}
