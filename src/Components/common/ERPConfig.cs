using System.Configuration;

namespace renrato.Components.common
{
    /// <summary>Settings of the application (appSettings).</summary>
    public class ERPConfig
    {
        /// <summary>The appSettings value of key, "" when it is not set.</summary>
        public static string GetString(string key)
        {
            return ConfigurationManager.AppSettings[key] ?? "";
        }
    }
}
