/*
 * Holds the read-only, application-scoped Gain, 1.9 unless App.config overrides it, behind one
 * synchronized shared instance; the reader tests expect it when the EEPROM gain is erased.
 */
using System.Configuration;

namespace CalmeVia
{
    /// <summary>
    /// The program's settings, read from App.config.
    /// </summary>
    internal sealed class CalmeViaProgram : ApplicationSettingsBase
    {
        public static CalmeViaProgram Default { get; } = (CalmeViaProgram)Synchronized(new CalmeViaProgram());

        [ApplicationScopedSetting]
        [DefaultSettingValue("1.9")]
        public double Gain
        {
            get { return (double)this["Gain"]; }
        }
    }
}
