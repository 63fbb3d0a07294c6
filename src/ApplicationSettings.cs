namespace ServiceBridge
{
    /// <summary>
    /// Settings that the calling app sets before it starts the helper; the defaults let
    /// StartServiceBridge run when it set nothing.
    /// </summary>
    public class ApplicationSettings
    {
        public static ApplicationSettings Instance { get; } = new ApplicationSettings();

        public AppBarSettings AppBar { get; } = new AppBarSettings();
        public PathSettings CurrentPath { get; } = new PathSettings();
    }

    public class AppBarSettings
    {
        /// <summary>
        /// Passed to the helper unquoted as a positional argument, so it must not be empty.
        /// </summary>
        public string Language { get; set; } = "es";
    }

    public class PathSettings
    {
        public string AdminPath { get; set; } = string.Empty;
        public string UserPath { get; set; } = string.Empty;
    }
}
