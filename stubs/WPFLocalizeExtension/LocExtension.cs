// Stand-in for WPFLocalizeExtension (not served by any registry here): the one member that
// Pelralin.Send2SignPlugin calls, resolving "Assembly:Dictionary:Key" through ResourceManager.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace WPFLocalizeExtension.Extensions
{
    public class LocExtension
    {
        /// <summary>
        /// The value of "Assembly:Dictionary:Key" from the .resx resources named Dictionary of that assembly,
        /// in the current UI culture; the default of T when the key is not there.
        /// </summary>
        public static T GetLocalizedValue<T>(string key)
        {
            var parts = key.Split(':');
            if (parts.Length != 3)
            {
                throw new ArgumentException("Expected 'Assembly:Dictionary:Key': " + key, nameof(key));
            }

            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == parts[0])
                ?? Assembly.Load(parts[0]);
            string resourceName = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n == parts[1] + ".resources" || n.EndsWith("." + parts[1] + ".resources", StringComparison.Ordinal));
            if (resourceName == null)
            {
                return default(T);
            }

            var resourceManager = new ResourceManager(resourceName.Substring(0, resourceName.Length - ".resources".Length), assembly);
            object value = resourceManager.GetObject(parts[2], CultureInfo.CurrentUICulture);
            return value is T typed ? typed : default(T);
        }
    }
}
