/*
 * Stores network/password pairs and station records in two text files through the platform's
 * iFileMethods service. Each method resolves that service through DependencyService with
 * GlobalInstance. Each record is one line: its fields are joined by ";§;" and the line ends with
 * Environment.NewLine. Reads split the file on the newline character, drop empty lines, and then
 * split each line on the separator. Network methods use Support.m_FileNameHotspot and station
 * methods use Support.m_FileName.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Mitemex
{
    public class clsFile
    {
        /// <summary>
        /// Rebuilds every line from its first two fields, so any later fields are dropped. It
        /// replaces the password on each line whose network matches and then writes the whole file
        /// back. If an exception is thrown, for example by a line without the separator at
        /// value[1], the catch swallows it before WriteFile runs, so the file stays unchanged.
        /// </summary>
        public static void UpdateNetworkPassoword(string network, string password)
        {
            try
            {
                string _ReadFile = DependencyService.Get<iFileMethods>(DependencyFetchTarget.GlobalInstance).ReadFile(Support.m_FileNameHotspot);
                string _StringToAppendFile = "";
                // A read result of "Error" or an empty file leaves the file as it is.
                if (_ReadFile != "Error" && _ReadFile != "")
                {
                    string[] lines = _ReadFile.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in lines)
                    {
                        string[] value = str.Split(new string[] { ";§;" }, StringSplitOptions.None);
                        if (value[0] == network)
                        {
                            value[1] = password;
                        }
                        _StringToAppendFile += value[0] + ";§;" + value[1] + Environment.NewLine;
                    }
                    DependencyService.Get<iFileMethods>(DependencyFetchTarget.GlobalInstance).WriteFile(_StringToAppendFile, Support.m_FileNameHotspot);
                }

            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Returns true at the first line whose first field equals network, compared
        /// case-sensitively. An unreadable or empty file, no match, or any exception gives false.
        /// </summary>
        public static bool CheckExistNetwork(string network)
        {
            try
            {
                string _ReadFile = DependencyService.Get<iFileMethods>(DependencyFetchTarget.GlobalInstance).ReadFile(Support.m_FileNameHotspot);
                if (_ReadFile != "Error" && _ReadFile != "")
                {
                    string[] line = _ReadFile.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in line)
                    {
                        string[] value = str.Split(new string[] { ";§;" }, StringSplitOptions.None);
                        if (value[0] == network)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }
        /// <summary>
        /// Appends a pair without checking for an existing entry, so a stored network gets a second
        /// line, and ReadFileNetwork then returns the first line's password. Returns the service's
        /// AppendFile result unchanged.
        /// </summary>
        public static int AppendFileNetwork(string network, string password)
        {
            int _NumBytesAppendFile = 0;
            string _StringToAppendFile = network + ";§;" + password + Environment.NewLine;
            _NumBytesAppendFile = DependencyService.Get<iFileMethods>(DependencyFetchTarget.GlobalInstance).AppendFile(_StringToAppendFile, Support.m_FileNameHotspot);
            return _NumBytesAppendFile;
        }
        /// <summary>
        /// Returns the second field of the first matching line. No match, an unreadable file and
        /// any exception all return the marker "ç°Error°ç", so callers compare against that marker,
        /// not against null or empty.
        /// </summary>
        public static string ReadFileNetwork(string network)
        {
            try
            {
                string _ReadFile = DependencyService.Get<iFileMethods>(DependencyFetchTarget.GlobalInstance).ReadFile(Support.m_FileNameHotspot);
                if (_ReadFile != "Error" && _ReadFile != "")
                {
                    string[] line = _ReadFile.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in line)
                    {
                        string[] value = str.Split(new string[] { ";§;" }, StringSplitOptions.None);
                        if (value[0] == network)
                        {
                            return value[1];
                        }
                    }
                }
            }
            catch (Exception)
            {

                return "ç°Error°ç";

            }
            return "ç°Error°ç";
        }
        /// <summary>
        /// Field order is device id, password, description, last access in the "s" pattern,
        /// isDefault as True or False, and then a trailing separator. ReadFile depends on this
        /// order.
        /// </summary>
        public static int AppendFile(clsStation Station)
        {
            int _NumBytesAppendFile = 0;
            string _StringToAppendFile = Station.m_DeviceId + ";§;" + Station.m_Password + ";§;" + Station.m_Description + ";§;" + Station.m_LastAccessDate.ToString("s") + ";§;" + Station.m_isDefault.ToString() + ";§;" + Environment.NewLine;
            _NumBytesAppendFile = DependencyService.Get<iFileMethods>(DependencyFetchTarget.GlobalInstance).AppendFile(_StringToAppendFile, Support.m_FileName);
            return _NumBytesAppendFile;

        }
        /// <summary>
        /// Replaces the station file with one line per station, in the AppendFile layout. An empty
        /// list writes an empty string, which ReadFile reads back as no stations.
        /// </summary>
        public static int WriteFile(List<clsStation> StationList)
        {
            int _WriteFile = 0;
            string _StringToAppendFile = "";
            foreach (clsStation _station in StationList)
            {
                _StringToAppendFile += _station.m_DeviceId + ";§;" + _station.m_Password + ";§;" + _station.m_Description + ";§;" + _station.m_LastAccessDate.ToString("s") + ";§;" + _station.m_isDefault.ToString() + ";§;" + Environment.NewLine;
            }
            _WriteFile = DependencyService.Get<iFileMethods>(DependencyFetchTarget.GlobalInstance).WriteFile(_StringToAppendFile, Support.m_FileName);
            return _WriteFile;

        }
        /// <summary>
        /// A line with fewer than five fields, a bad boolean or a bad date throws an exception. The
        /// catch then clears the list, so one bad line makes the whole result empty.
        /// </summary>
        public static List<clsStation> ReadFile()
        {
            List<clsStation> _StationList = new List<clsStation>();
            try
            {
                string _ReadFile = DependencyService.Get<iFileMethods>(DependencyFetchTarget.GlobalInstance).ReadFile(Support.m_FileName);
                if (_ReadFile != "Error" && _ReadFile != "")
                {
                    string[] line = _ReadFile.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in line)
                    {
                        string[] value = str.Split(new string[] { ";§;" }, StringSplitOptions.None);
                        // Arguments are passed as id, description, false, password and isDefault,
                        // so value[2] comes before value[1].
                        clsStation _station = new clsStation(value[0], value[2], false, value[1], Boolean.Parse(value[4]));
                        // The date is written in the sortable format, which parses under any
                        // culture; a date in a culture's own format parses under that culture.
                        _station.m_LastAccessDate = DateTime.Parse(value[3]);
                        _StationList.Add(_station);
                    }
                }
            }
            catch (Exception)
            {

                _StationList.Clear();

            }

            return _StationList;

        }
    }
}
