/*
 * Holds fixed names and paths used to launch and address the helper process, plus the per-language
 * data folders it is given.
 */
using System.Collections.Generic;

namespace ServiceBridge
{
    public static class Constants
    {
        public const string ServiceBridge = "Jalnetro Service Bridge";
        public const string ServiceBridgeLocation = @"THSB\Jalnetro Service Bridge.exe";

        public const string SpanishDictionaryTitle = "Jalnetro Diccionario";

        /// <summary>
        /// Keyed by the app bar language code, with a "default" entry as fallback that points to
        /// the same folder as "es".
        /// </summary>
        public static Dictionary<string, string> DataPaths = new Dictionary<string, string>() {
            {"es", @"Locale\ES"},
            {"fr", @"Locale\FR"},
            {"default", @"Locale\ES"}
        };

        public const string ProhibitFileName = "prohibit.json";

        public const string ServiceBrigdeGuid = "62D44831-F4B2-4A9F-B4E9-6485A192FA09";
    }
}
