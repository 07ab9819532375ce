namespace UpsilonLanguageServer
{
    /// <summary>
    /// The settings an editor sends with workspace/didChangeConfiguration.
    /// </summary>
    public class SettingsRoot
    {
        public LanguageServerSettings UpsilonLanguageServer { get; set; } = new LanguageServerSettings();

        public class LanguageServerSettings
        {
            public int MaxNumberOfProblems { get; set; } = 100;

            /// <summary>
            /// The folder of the modules that scripts require, relative to the workspace.
            /// </summary>
            public string ModuleDirectory { get; set; } = ".";
        }
    }
}
