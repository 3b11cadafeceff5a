namespace ScalesView.Properties
{
    /// <summary>
    /// Read-only program settings: the folder under LocalApplicationData (appended as is, so it
    /// starts with a separator) and the names of the files ScalesSaver keeps there.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/ScalesView100")]
        public string DirectoryInit100
        {
            get { return ((string)(this["DirectoryInit100"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/ScalesViewBK")]
        public string DirectoryInitBK
        {
            get { return ((string)(this["DirectoryInitBK"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Keys.dat")]
        public string FileKey
        {
            get { return ((string)(this["FileKey"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Form.dat")]
        public string FileForm
        {
            get { return ((string)(this["FileForm"])); }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Scales.dat")]
        public string FileScales
        {
            get { return ((string)(this["FileScales"])); }
        }
    }
}
