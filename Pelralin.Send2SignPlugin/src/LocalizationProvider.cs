namespace Pelralin.Send2SignPlugin
{
    using Properties;

    using WPFLocalizeExtension.Extensions;

    /// <summary>
    /// Localization Provider
    /// </summary>
    public static class LocalizationProvider
    {
        /// <summary>
        /// The assembly name
        /// </summary>
        private static readonly string assemblyName;

        /// <summary>
        /// Initializes static members of the <see cref="LocalizationProvider" /> class.
        /// </summary>
        static LocalizationProvider()
        {
            // Built once per process. Key "Title" becomes "<PluginHosApp>:Resources:Title", the
            // assembly:dictionary:key form WPFLocalizeExtension resolves.
            assemblyName = Settings.Default.PluginHosApp + ":Resources:";
        }

        /// <summary>
        /// Gets the localized value.
        /// </summary>
        /// <param name="key">The key.</param>
        public static T GetLocalizedValue<T>(string key)
        {
            return LocExtension.GetLocalizedValue<T>(assemblyName + key);
        }

        /// <summary>
        /// Gets the localized value format.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="args">The arguments.</param>
        public static string GetLocalizedValueFormat(string key, params object[] args)
        {
            // The localized text is the format string, so its placeholders must match the count of
            // args or string.Format throws.
            return string.Format(LocExtension.GetLocalizedValue<string>(assemblyName + key), args);
        }
    }
}
