using System.Configuration;

namespace EVADE.Properties
{
    /// <summary>
    /// The user's settings, kept between runs in the user's own configuration file.
    /// </summary>
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Whether usage data may be collected; null until the user has answered.
        /// </summary>
        [UserScopedSetting]
        public bool? MetricsEnabled
        {
            get => (bool?)this[nameof(MetricsEnabled)];
            set => this[nameof(MetricsEnabled)] = value;
        }
    }
}
