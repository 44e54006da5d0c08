/*
 * Implements iAzure for Android, registered with the Xamarin.Forms DependencyService, by building
 * a SQL Server connection string from the server, database and login values passed into each call.
 * A station code maps to two tables, TBL_<code>_DATA and TBL_<code>_DEVICE. DetailedData and
 * ReadLastData read rows from the data table and decode each row's byte blob into a list of
 * cls_Sensor. Login and Update first look the code up in TBL_DEVICES_LIST, then confirm that both
 * tables exist through isTableExist before reading the device table. Table names can't be sent as
 * SQL parameters, so QuoteName bracket-quotes them. Exceptions raised during the query work are
 * caught and turned into return codes, null or an empty result object.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

[assembly: Xamarin.Forms.Dependency(typeof(Mitemex.Droid.Azure))]

namespace Mitemex.Droid
{
    /// <summary>
    /// Every public method opens and disposes its own connection, so the class holds no state
    /// between calls.
    /// </summary>
    public class Azure : iAzure
    {
        /// <summary>
        /// Returns one sensor list per data row whose TimeStamp is 0 to 15 days before Day, paired
        /// with that row's timestamp. If anything in the read or decode throws, the partial results
        /// are discarded and a parameterless clsDetailedMeasures is returned instead.
        /// </summary>
        public clsDetailedMeasures DetailedData(string Code, DateTime Day, string ServerName, string DatabaseName, string UserId, string UserPassword)
        {
            string source = "Server=" + ServerName + ";Database=" + DatabaseName + ";User Id=" + UserId + ";Password=" + UserPassword + ";Trusted_Connection=false";
            List<double> sensor_values = new List<double>();
            List<byte[]> measures = new List<byte[]>();
            List<DateTime> timestamps = new List<DateTime>();
            List<DateTime> p_timestamps = new List<DateTime>();
            List<int> versions = new List<int>();
            clsDetailedMeasures detailedData;
            List<List<cls_Sensor>> allsensors = new List<List<cls_Sensor>>();
            try
            {
                using (SqlConnection conn = new SqlConnection(source))
                {
                    conn.Open();
                    // DATEDIFF(day, TimeStamp, @day) counts calendar-day boundaries crossed. A row
                    // stamped on Day itself scores 0, a row 15 days earlier scores 15, and rows
                    // later than Day score negative and are excluded.
                    string query = "SELECT * FROM " + QuoteName("TBL_" + Code + "_DATA") + "  WHERE  DATEDIFF(day, TimeStamp, @day) between 0 and 15";
                    using (SqlCommand command = new SqlCommand(query, conn))
                    {
                        command.Parameters.AddWithValue("@day", Day);
                        SqlDataReader reader = command.ExecuteReader();
                        using (reader)
                        {
                            while (reader.Read())
                            {
                                // Columns are read by position: 1 is the timestamp, 2 is the blob
                                // format version as an int, and 3 is the blob. A NULL or a
                                // different SQL type makes the cast throw, which lands in the
                                // catch.
                                timestamps.Add((DateTime)reader[1]);
                                versions.Add((int)reader[2]);
                                measures.Add((byte[])reader[3]);
                            }
                        }
                        // The three lists are filled in lockstep, one entry per row, so these two
                        // counters always hold the same value and index the same row.
                        int timestamp_count = 0;
                        int version_count = 0;
                        foreach (byte[] measure in measures)
                        {
                            int index = 0;
                            // The first blob byte is the sensor count (0 to 255). A blob with no
                            // bytes throws here, and a count of 0 yields an empty sensor list for
                            // that row.
                            int num_sens = measure[index];
                            index++;
                            List<cls_Sensor> sensors_list = new List<cls_Sensor>();
                            for (int i = 0; i < num_sens; i++)
                            {
                                // A fresh list is created for each sensor so that no two
                                // cls_Sensor objects are handed the same list instance.
                                sensor_values = new List<double>();
                                int devtype = 0;
                                int unittype = 0;
                                int precision = 0;
                                int sensor_num_meas = 0;
                                int dataType = 0;
                                // Versions 2 and 3 store, per sensor, the bytes devtype, unittype,
                                // precision and count, followed by count 4-byte floats. Version 3
                                // adds a leading dataType byte, which otherwise stays 0. For
                                // example, version 2 with count 3 consumes 4 + 3*4 = 16 bytes.
                                switch (versions[version_count])
                                {
                                    case 3:
                                        dataType = measure[index];
                                        index++;
                                        devtype = measure[index];
                                        index++;
                                        unittype = measure[index];
                                        index++;
                                        precision = measure[index];
                                        index++;
                                        sensor_num_meas = measure[index];
                                        index++;
                                        for (int j = 0; j < sensor_num_meas; j++)
                                        {
                                            // BitConverter reads in the platform's byte order.
                                            // Reading past the end of the blob throws, which
                                            // discards the whole result.
                                            float singleval = BitConverter.ToSingle(measure, index);
                                            sensor_values.Add(singleval);
                                            index += sizeof(float);
                                        }
                                        break;
                                    case 2:
                                        devtype = measure[index];
                                        index++;
                                        unittype = measure[index];
                                        index++;
                                        precision = measure[index];
                                        index++;
                                        sensor_num_meas = measure[index];
                                        index++;
                                        for (int j = 0; j < sensor_num_meas; j++)
                                        {
                                            float singleval = BitConverter.ToSingle(measure, index);
                                            sensor_values.Add(singleval);
                                            index += sizeof(float);
                                        }
                                        break;
                                    // Version 1 has the same header as version 2 but stores 8-byte
                                    // doubles, so count 2 consumes 4 + 16 = 20 bytes. Any other
                                    // version reads nothing, leaves index unchanged and still adds
                                    // a sensor with zero fields and no values.
                                    case 1:
                                        devtype = measure[index];
                                        index++;
                                        unittype = measure[index];
                                        index++;
                                        precision = measure[index];
                                        index++;
                                        sensor_num_meas = measure[index];
                                        index++;
                                        for (int j = 0; j < sensor_num_meas; j++)
                                        {
                                            double val = BitConverter.ToDouble(measure, index);
                                            sensor_values.Add(val);
                                            index += sizeof(double);
                                        }
                                        break;
                                }
                                sensors_list.Add(new cls_Sensor(devtype, unittype, precision, sensor_num_meas, sensor_values, dataType));
                            }
                            allsensors.Add(sensors_list);
                            // A timestamp is recorded only after its row has decoded, so
                            // p_timestamps stays aligned with allsensors.
                            p_timestamps.Add(timestamps[timestamp_count]); timestamp_count++; version_count++;
                        }
                    }
                }
                detailedData = new clsDetailedMeasures(allsensors, p_timestamps);
            }
            catch (Exception) { detailedData = new clsDetailedMeasures(); return detailedData; }
            return detailedData;

        }

        /// <summary>
        /// Decodes only the row with the highest Id, using the same blob layout as DetailedData. It
        /// also publishes that row's timestamp to Support.LastUpdate. Any exception raised after
        /// the connection object is created returns null.
        /// </summary>
        public List<cls_Sensor> ReadLastData(string Code, string ServerName, string DatabaseName, string UserId, string UserPassword)
        {
            string source = "Server=" + ServerName + ";Database=" + DatabaseName + ";User Id=" + UserId + ";Password=" + UserPassword + ";Trusted_Connection=false";
            // This default stands in when the query returns no row. The empty blob then throws at
            // the first byte read, so an empty table yields null after LastUpdate has been set to
            // DateTime.MinValue.
            cls_Data lastmeasure = new cls_Data(DateTime.MinValue, 0, new byte[0]);
            List<cls_Sensor> sensors_list = new List<cls_Sensor>();
            using (SqlConnection conn = new SqlConnection(source))
            {
                try
                {
                    conn.Open();
                    // If several rows shared the maximum Id, the loop below would keep the last
                    // one read.
                    String query = "SELECT * FROM " + QuoteName("TBL_" + Code + "_DATA") + " WHERE Id = (SELECT MAX(Id) FROM " + QuoteName("TBL_" + Code + "_DATA") + ")";
                    using (SqlCommand command = new SqlCommand(query, conn))
                    {
                        SqlDataReader reader = command.ExecuteReader();
                        using (reader)
                        {
                            while (reader.Read())
                            {
                                lastmeasure = new cls_Data((DateTime)reader[1], (int)reader[2], (byte[])reader[3]);
                            }
                        }
                    }

                    // This is assigned before decoding, so LastUpdate changes even when decoding
                    // then fails and null is returned.
                    Support.LastUpdate = lastmeasure.m_TimeStamp;

                    int index = 0;
                    int num_sens = lastmeasure.m_MeasuresByte[index];
                    index++;
                    // A blob whose count byte is 0 returns an empty list, which is distinct from
                    // the null returned on failure.
                    for (int i = 0; i < num_sens; i++)
                    {
                        int devtype = 0;
                        int unittype = 0;
                        int precision = 0;
                        int sensor_num_meas = 0;
                        int dataType = 0;
                        List<double> sensor_values = new List<double>();
                        // The per-version layout matches DetailedData: version 3 adds a dataType
                        // byte, versions 2 and 3 use floats, and version 1 uses doubles.
                        switch (lastmeasure.m_Version)
                        {
                            case 3:
                                dataType = lastmeasure.m_MeasuresByte[index];
                                index++;
                                devtype = lastmeasure.m_MeasuresByte[index];
                                index++;
                                unittype = lastmeasure.m_MeasuresByte[index];
                                index++;
                                precision = lastmeasure.m_MeasuresByte[index];
                                index++;
                                sensor_num_meas = lastmeasure.m_MeasuresByte[index];
                                index++;
                                for (int j = 0; j < sensor_num_meas; j++)
                                {
                                    float singleval = BitConverter.ToSingle(lastmeasure.m_MeasuresByte, index);
                                    sensor_values.Add(singleval);
                                    index += sizeof(float);
                                }
                                break;
                            case 2:
                                devtype = lastmeasure.m_MeasuresByte[index];
                                index++;
                                unittype = lastmeasure.m_MeasuresByte[index];
                                index++;
                                precision = lastmeasure.m_MeasuresByte[index];
                                index++;
                                sensor_num_meas = lastmeasure.m_MeasuresByte[index];
                                index++;
                                for (int j = 0; j < sensor_num_meas; j++)
                                {
                                    float singleval = BitConverter.ToSingle(lastmeasure.m_MeasuresByte, index);
                                    sensor_values.Add(singleval);
                                    index += sizeof(float);
                                }
                                break;
                            case 1:
                                devtype = lastmeasure.m_MeasuresByte[index];
                                index++;
                                unittype = lastmeasure.m_MeasuresByte[index];
                                index++;
                                precision = lastmeasure.m_MeasuresByte[index];
                                index++;
                                sensor_num_meas = lastmeasure.m_MeasuresByte[index];
                                index++;
                                for (int j = 0; j < sensor_num_meas; j++)
                                {
                                    double val = BitConverter.ToDouble(lastmeasure.m_MeasuresByte, index);
                                    sensor_values.Add(val);
                                    index += sizeof(double);
                                }
                                break;
                        }
                        sensors_list.Add(new cls_Sensor(devtype, unittype, precision, sensor_num_meas, sensor_values, dataType));
                    }
                }
                catch (Exception)
                {
                    // Null is the failure signal, so callers must check for it before iterating.
                    sensors_list = null;
                    return sensors_list;
                }
            }
            return sensors_list;
        }

        //IN QUESTO METODO VIENE EFFETTUATO IL LOGIN DI UNA NUOVA STAZIONE
        public int Login(string Code, string Password, ref string Description, ref string TableDevice, ref string TableData,
                            string ServerName, string DatabaseName, string UserId, string UserPassword)
        {
            // Return codes are: 1 when a device-table row's password matches; 0 when no row
            // matches or the table is empty; -1 when the code is not listed or either table is
            // missing (isTableExist errors count as missing); and -2 on any exception.
            string source = "Server=" + ServerName + ";Database=" + DatabaseName + ";User Id=" + UserId + ";Password=" + UserPassword + ";Trusted_Connection=false";
            int result = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(source))
                {
                    conn.Open();
                    //Check if Device exist in DEVICE_LIST
                    bool rowExists = false;
                    // The code is passed as a parameter here, unlike the table names below, which
                    // are built by concatenation and bracket-quoted.
                    using (SqlCommand command = new SqlCommand("SELECT COUNT(*) FROM TBL_DEVICES_LIST WHERE DeviceID=@deviceid", conn))
                    {
                        command.Parameters.AddWithValue("@deviceid", Code);
                        int count = (int)command.ExecuteScalar(); rowExists = (count > 0);

                    }
                    if (rowExists)
                    {
                        string tabledevice = "TBL_" + Code + "_DEVICE";
                        string tabledata = "TBL_" + Code + "_DATA";
                        // Each check opens its own extra connection while conn stays open. Only a
                        // return value of 1 counts, so an error (-1) is treated like a missing
                        // table.
                        int devicexist = isTableExist(tabledevice, ServerName, DatabaseName, UserId, UserPassword);
                        int dataexist = isTableExist(tabledata, ServerName, DatabaseName, UserId, UserPassword);
                        if (dataexist == 1 && devicexist == 1)
                        {
                            // The output table names are set as soon as both tables exist, even if
                            // the password check then fails.
                            TableDevice = tabledevice;
                            TableData = tabledata;
                            using (SqlCommand com = new SqlCommand("SELECT * FROM " + QuoteName(tabledevice), conn))
                            {
                                using (SqlDataReader reader = com.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // Column 7 is trimmed at both ends and compared to
                                        // Password with C#'s ordinal, case-sensitive ==. The first
                                        // matching row wins, and its column 8, with trailing
                                        // spaces removed, becomes Description. A NULL in either
                                        // column throws, giving -2.
                                        if (reader.GetString(7).Trim() == Password)
                                        {
                                            Description = reader.GetString(8).TrimEnd();
                                            result = 1;
                                            break;
                                        }
                                        else
                                        {
                                            result = 0;
                                            //Password Errata.
                                        }
                                    }
                                }
                            }
                        }
                        else { result = -1; } //No table
                    }
                    else
                    {
                        result = -1;
                        //La stazione non è stata trovata
                    }
                }
            }
            catch (Exception) { result = -2; } //Error
            return result;
        }

        /// <summary>
        /// Performs the same listing and table checks as Login but without a password, copying
        /// column 8 of the device table into Station.m_Description. Returns 0 on success, including
        /// when the table has no rows and the description is left unchanged, -1 when the station or
        /// a table is missing, and -2 on an exception.
        /// </summary>
        public int Update(ref clsStation Station, string ServerName, string DatabaseName, string UserId, string UserPassword)
        {
            string source = "Server=" + ServerName + ";Database=" + DatabaseName + ";User Id=" + UserId + ";Password=" + UserPassword + ";Trusted_Connection=false";
            int result = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(source))
                {
                    conn.Open();
                    //Check if Device exist in DEVICE_LIST
                    bool rowExists = false;
                    using (SqlCommand command = new SqlCommand("SELECT COUNT(*) FROM TBL_DEVICES_LIST WHERE DeviceID=@deviceid", conn))
                    {
                        command.Parameters.AddWithValue("@deviceid", Station.m_DeviceId);
                        int count = (int)command.ExecuteScalar(); rowExists = (count > 0);

                    }
                    if (rowExists)
                    {
                        string tabledevice = "TBL_" + Station.m_DeviceId + "_DEVICE";
                        string tabledata = "TBL_" + Station.m_DeviceId + "_DATA";
                        int devicexist = isTableExist(tabledevice, ServerName, DatabaseName, UserId, UserPassword);
                        int dataexist = isTableExist(tabledata, ServerName, DatabaseName, UserId, UserPassword);
                        if (dataexist == 1 && devicexist == 1)
                        {
                            using (SqlCommand com = new SqlCommand("SELECT * FROM " + QuoteName(tabledevice), conn))
                            {
                                using (SqlDataReader reader = com.ExecuteReader())
                                {
                                    // Every row overwrites the description, so with several rows
                                    // the last one read wins.
                                    while (reader.Read())
                                    {
                                        Station.m_Description = reader.GetString(8).TrimEnd();
                                    }
                                }
                            }
                            result = 0; //OK

                        }
                        else { result = -1; } //No table
                    }
                    else
                    {
                        result = -1;
                        //La stazione non è stata trovata
                    }
                }
            }
            catch (Exception) { result = -2; } //Error
            return result;
        }
        /// <summary>
        /// Returns 1 if any row of sys.tables has a name equal to tableName, 0 if none does, and -1
        /// if connecting or reading throws.
        /// </summary>
        private int isTableExist(string tableName, string ServerName, string DatabaseName, string UserId, string UserPassword)
        {
            SqlConnection connection = null;
            SqlCommand command = null;
            int retValue = 0;

            try
            {
                string source = "Server=" + ServerName + ";Database=" + DatabaseName + ";User Id=" + UserId + ";Password=" + UserPassword + ";Trusted_Connection=false";

                using (connection = new SqlConnection(source ))
                {
                    connection.Open();

                    using (command = new SqlCommand("SELECT * FROM sys.tables", connection))
                    {
                        using (SqlDataReader reader = command.ExecuteReader())
                        {

                            while (reader.Read())
                            {
                                // Column 0 of sys.tables is the table name. The C# == comparison
                                // is case-sensitive and ignores schema, so a name differing only
                                // in case is reported as absent.
                                if (reader.GetString(0) == tableName)
                                {
                                    retValue = 1;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                retValue = -1;
            }
            finally
            {
                if (command != null)
                {
                    command.Dispose();
                    command = null;
                }

                if (connection != null)
                {
                    connection.Close();
                    connection.Dispose();
                    connection = null;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Wraps the name in brackets and doubles any ']' so it cannot end the identifier early.
        /// For example, TBL_a]b_DATA becomes [TBL_a]]b_DATA].
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }
    }
}
