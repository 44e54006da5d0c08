/*
 * Holds app-wide static state: the internet flag, station and sensor lists, Azure connection
 * settings, data file names, today's detailed measures, last update time and GUI measure lists.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.IO;

namespace Mitemex
{
    public class Support
    {
        // Variables to manage Resources
        public static bool m_isInternetAvalable = false;
        /// <summary>
        /// List lookups such as Contains and Remove match stations by m_DeviceId alone, through
        /// clsStation's Equals.
        /// </summary>
        public static List<clsStation> m_ListStations = new List <clsStation>();
        public static List<cls_Sensor> m_ListSensors = new List <cls_Sensor>();

        // Azure Database
        public static string m_AzureServerName = "tcp:sampleserver.example,1433";
        public static string m_AzureDatabaseName = "mySampleDatabase";
        public static string m_AzureUserId = "<user-id>";
        public static string m_AzurePassword = "<password>";
        public static string m_AzureTableDevice = "";
        public static string m_AzureTableData = "";

        // File Data
        public static string m_FileName = "Data.txt";
        public static string m_FileNameHotspot = "Hotspot.txt";
        public static clsDetailedMeasures DetailedMeasuresListToday = new clsDetailedMeasures();
        /// <summary>
        /// Stays DateTime.MinValue until assigned.
        /// </summary>
        public static DateTime LastUpdate;

        // GUI Measures
        public static List<List<cls_DataGUI>> tmpList = new List<List<cls_DataGUI>>();

    }
}
