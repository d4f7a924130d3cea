using System.Collections.Generic;

/// <summary>
/// @brief
///     The interface for accessing software settings.
/// </summary>
namespace Ixvera.IFace.Csi
{
    /// <summary>
    /// Reads and writes setting items by key and reports allowed values.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Gets a setting items corresponding to a specific key. 
        /// </summary>

        List<SettingItem> GetSetting(List<string> keys);
        /// <summary>
        /// Sets the values of setting items. 
        /// </summary>

        void SetSetting(List<SettingItem> items);
        /// <summary>
        /// Gets the possible values for the keys to setup the setting items list.
        /// </summary>
        /// <returns>Available possible values for the requested key.</returns>

        PossibleValues GetPossibleValues(string key);

    }
}
