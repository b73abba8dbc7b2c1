namespace MibeTor.Properties
{
    /// <summary>
    /// The program's user settings, kept per user by the .NET settings provider.
    /// </summary>
    internal sealed class Settings : System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The printer chosen in File > Printers; empty means the system default printer.
        /// </summary>
        [System.Configuration.UserScopedSetting]
        [System.Configuration.DefaultSettingValue("")]
        public string SelectedPrinter
        {
            get { return (string)this["SelectedPrinter"]; }
            set { this["SelectedPrinter"] = value; }
        }
    }
}
