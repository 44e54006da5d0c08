using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mitemex
{
    /// <summary>
    /// Interface Azure's Database
    /// </summary>
    public interface iAzure
    {
        /// <summary>
        /// Logins the specified station code.
        /// </summary>
        /// <param name="StationCode">The station code.</param>
        /// <param name="StationPassword">The station password.</param>
        /// <param name="Description">The description.</param>
        /// <param name="TableDevice">The table device.</param>
        /// <param name="TableData">The table data.</param>
        /// <param name="ServerName">Name of the server.</param>
        /// <param name="DatabaseName">Name of the database.</param>
        /// <param name="UserId">The user unique identifier.</param>
        /// <param name="UserPassword">The user password.</param>
        /// <returns>The result code of the login in Azure.</returns>
        int Login(string StationCode, string StationPassword,  ref string Description,
                     ref string TableDevice, ref string TableData,
                     string ServerName, string DatabaseName, string UserId, string UserPassword);
        /// <summary>
        /// Updates the specified station.
        /// </summary>
        /// <param name="Station">The station.</param>
        /// <param name="ServerName">Name of the server.</param>
        /// <param name="DatabaseName">Name of the database.</param>
        /// <param name="UserId">The user unique identifier.</param>
        /// <param name="UserPassword">The user password.</param>
        /// <returns>number of inserted records for detailed measures for today in Azure.</returns>
        int Update(ref clsStation Station,string ServerName, string DatabaseName,
                                        string UserId, string UserPassword);
        /// <summary>
        /// Import Database measures
        /// </summary>
        /// <param name="Code">The station code.</param>
        /// <param name="Day">The day.</param>
        /// <param name="ServerName">Name of the server.</param>
        /// <param name="DatabaseName">Name of the database.</param>
        /// <param name="UserId">The user unique identifier.</param>
        /// <param name="UserPassword">The user password.</param>
        /// <returns>clsDetailedMeasures.</returns>
        clsDetailedMeasures DetailedData(string Code, System.DateTime Day, string ServerName, string DatabaseName,
            string UserId, string UserPassword);
        /// <summary>
        /// Reads the last measure of the station.
        /// </summary>
        /// <returns>The sensors of the last measure, or null on error.</returns>
        List<cls_Sensor> ReadLastData(string Code, string ServerName, string DatabaseName, string UserId, string UserPassword);
    }
    /// <summary>
    /// Interface to read and write from device
    /// </summary>
    public interface iFileMethods
    {
        /// <summary>
        /// Appends to file.
        /// </summary>
        /// <param name="s">The string to add</param>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        int AppendFile(string s, string filename);

        /// <summary>
        /// Reads the file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>cartain the file reads.</returns>
        string ReadFile(string filename);

        /// <summary>
        /// Writes to file.
        /// </summary>
        /// <param name="s">The string to add.</param>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        int WriteFile(string s, string filename);

        /// <summary>
        /// Deletes the row from file.
        /// </summary>
        /// <param name="idStation">The unique identifier station.</param>
        /// <param name="filename">The filename.</param>
        /// <returns>Delete into file the row of specified station</returns>
        int DeleteRow (string idStation, string filename);
    }
    /// <summary>
    /// Interface to check internet
    /// </summary>
    public interface iInternet
    {
        /// <summary>
        /// Its result is the kind of value cached in Support.m_isInternetAvalable, which starts
        /// false.
        /// </summary>
        bool isInternetAvailable();
    }
    /// <summary>
    /// Interface Open Settings
    /// </summary>
    public interface iSettings
    {
        /// <summary>
        /// Hands control to the platform settings screen so the user can enable network access.
        /// </summary>
        void OpenSettings();
        /// <summary>
        /// Registers the device ids of the stations as notification tags.
        /// </summary>
        void UpdateNotifications(List<string> DeviceIds);
    }
    /// <summary>
    /// Interface to manage wifi
    /// </summary>
    public interface iWifi
    {
        /// <summary>
        /// Returns the name of the current Wi-Fi network as reported by the platform.
        /// </summary>
        string Wifi();
        /// <summary>
        /// Blocking connect to a hotspot by SSID and password; the int is a platform result code.
        /// </summary>
        int Connect(string ssid, string password);
        /// <summary>
        /// Asynchronous variant for platforms whose Wi-Fi API must not block the calling thread.
        /// </summary>
        Task<int> ConnectUWP(string ssid, string password);
        /// <summary>
        /// Checks whether the device is currently on a network, as opposed to reaching the
        /// internet.
        /// </summary>
        bool CheckNetwork();
        /// <summary>
        /// Returns whether leaving the current network succeeded, so a later Reconnect can restore
        /// it.
        /// </summary>
        bool Disconnect();
        /// <summary>
        /// Returns to the previous network after a hotspot session; gives no result, so success
        /// must be checked with CheckNetwork.
        /// </summary>
        void Reconnect();
        /// <summary>
        /// Returns the names of the Wi-Fi networks in range.
        /// </summary>
        List<string> GetWifiNetworks();
        /// <summary>
        /// Asynchronous variant of GetWifiNetworks.
        /// </summary>
        Task<List<string>> GetWifiNetworksUWP();
    }
    
}
