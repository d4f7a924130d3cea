/// <summary>
/// @brief
///     Represents the server class to connect the consumer to the provider for the CSI.
/// </summary>

namespace Ixvera.IFace.Csi
{
    /// <summary>
    /// Entry point from which a named settings server is obtained.
    /// </summary>
    public interface ICsiServer
    {
        /// <summary>
        /// Connects the consumer (calls this function) to the provider. 
        /// </summary>

        ISettings GetSettingsServer(string name);

    }
}
