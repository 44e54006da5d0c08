/*
 * Turns a list of decoded sensors into flat display rows, one cls_DataGUI for each reading that
 * its sensor type knows how to label. SelezionaTipo walks each sensor and then each of its values.
 * The pair of sensor type and value index picks the row's name, unit, icon and location tag. Every
 * row copies its sensor's address, so rows from one sensor share an address. Rows come out in
 * sensor order and then value order, and the class holds no state, so calls are independent.
 */
using System;
using System.Collections.Generic;

namespace Mitemex
{
    public class clsCaricamentoSensori
    {
        /// <summary>
        /// Returns a new list on every call. Null or empty input gives an empty list rather than
        /// null, so the result can be used without a null check.
        /// </summary>
        public List<cls_DataGUI> SelezionaTipo(List<cls_Sensor> m_ListSensors)
        {

            List<cls_DataGUI> m_DataGUI = new List<cls_DataGUI>();

            // Null and empty input both skip the loops and reach the Clear and return at the end.
            if (m_ListSensors != null)
            {
                if (m_ListSensors.Count > 0)
                {
                    cls_DataGUI temp;
                    // The outer loop goes by sensor and the inner loop by reading, so a sensor
                    // with three values yields up to three rows, in value order.
                    for (int i = 0; i < m_ListSensors.Count; i++)
                    {
                        for (int j = 0; j < m_ListSensors[i].m_Values.Count; j++)
                        {
                            // m_Type is an int compared against enum members cast to int. A type
                            // with no matching case label, or None, adds no row for any of its
                            // values.
                            switch (m_ListSensors[i].m_Type)
                            {
                                // A sound level sensor maps every value, whatever its index, to a
                                // Noise row, so two values give two Noise rows.
                                case (int)clsTipologiaSensore.enTipologiaSensore.Fonometro:

                                    // Values are formatted with the default ToString, so the
                                    // decimal separator follows the current culture.
                                    temp = new cls_DataGUI("Noise", "dB", "SmallNoise.png", "Location", m_ListSensors[i].m_Values[j].ToString(), m_ListSensors[i].m_Address);
                                    m_DataGUI.Add(temp);

                                    break;
                                // Only index 0 (lux) and index 1 (UV) are labelled; any further
                                // value on this sensor adds nothing.
                                case (int)clsTipologiaSensore.enTipologiaSensore.Luxmetro_e_Raggi_UV:
                                    switch (j)
                                    {
                                        case 0:
                                            temp = new cls_DataGUI("Lux", "lx", "SmallLux.png", "Location", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                        case 1:
                                            temp = new cls_DataGUI("Uv", "Uv", "SmallUV.png", "Location", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                    }     
                                    break;
                                // Both types share one mapping: index 0 is temperature, 1
                                // pressure, 2 humidity and 3 air quality. A sensor of either type
                                // that has four values therefore gets an air quality row.
                                case (int)clsTipologiaSensore.enTipologiaSensore.Temperatura_Umidita_Pressione:
                                case (int)clsTipologiaSensore.enTipologiaSensore.Temperatura_Umidita_Pressione_iAQ:
                                    switch (j)
                                    {
                                        case 0:
                                            // Only temperature is rounded, to one decimal before
                                            // formatting; for example 21.46 becomes 21.5. Other
                                            // readings keep full precision.
                                            temp = new cls_DataGUI("Temperature", "'C", "SmallTemperature.png", "Location", Math.Round(m_ListSensors[i].m_Values[j],1).ToString(),m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                        case 1:
                                            temp = new cls_DataGUI("Pressure", "mb", "SmallPressure.png", "Location", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                        case 2:
                                            temp = new cls_DataGUI("Humidity", "%", "SmallHumidity.png", "Location", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                        case 3:
                                            temp = new cls_DataGUI("Air quality", "IAQ", "SmallAirQuality.png", "Location", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                    }
                                    break;
                                // Index 0 becomes a CO2 row in ppm and index 1 a VOC row in ppb;
                                // later values add nothing.
                                case (int)clsTipologiaSensore.enTipologiaSensore.Equivalent_CO2_Total_VOC_Air_Quality:

                                    switch (j)
                                    {
                                        case 0:
                                            temp = new cls_DataGUI("CO2", "ppm", "SmallCO2.png", "Location", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                        case 1:
                                            temp = new cls_DataGUI("VOC", "ppb", "SmallVOC.png", "Location", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                    }
                                    break;
                                // As with the sound sensor, every value of a CO sensor becomes its
                                // own CO row.
                                case (int)clsTipologiaSensore.enTipologiaSensore.CO_Monossido_di_Carbonio:
                                    temp = new cls_DataGUI("CO", "ppm ", "SmallCO.png", "Location", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                    m_DataGUI.Add(temp);

                                    break;
                                // This type carries the whole set in one sensor. Indexes 0 to 9
                                // are noise, lux, UV, temperature, pressure, humidity, air
                                // quality, CO2, VOC and CO, all tagged External rather than
                                // Location. This is the same order as type codes 0 to 9 in
                                // cls_DataGUI.SetValues, and index 10 or above adds nothing.
                                case (int)clsTipologiaSensore.enTipologiaSensore.Test_Periferico_LORA:

                                    switch (j)
                                    {
                                        case 0:
                                            temp = new cls_DataGUI("Noise", "dB", "SmallNoise.png", "External", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;

                                        case 1:
                                            temp = new cls_DataGUI("Lux", "lx", "SmallLux.png", "External", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                        case 2:
                                            temp = new cls_DataGUI("Uv", "Uv", "SmallUV.png", "External", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                        case 3:
                                            // Temperature is rounded to one decimal here too, the
                                            // same as in the local branch.
                                            temp = new cls_DataGUI("Temperature", "'C", "SmallTemperature.png", "External", Math.Round(m_ListSensors[i].m_Values[j], 1).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                        case 4:
                                            temp = new cls_DataGUI("Pressure", "mb", "SmallPressure.png", "External", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                        case 5:
                                            temp = new cls_DataGUI("Humidity", "%", "SmallHumidity.png", "External", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                        case 6:
                                            temp = new cls_DataGUI("Air quality", "IAQ", "SmallAirQuality.png", "External", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                        case 7:
                                            temp = new cls_DataGUI("CO2", "ppm", "SmallCO2.png", "External", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                        case 8:
                                            temp = new cls_DataGUI("VOC", "ppb", "SmallVOC.png", "External", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                        case 9:
                                            temp = new cls_DataGUI("CO", "ppm ", "SmallCO.png", "External", (m_ListSensors[i].m_Values[j]).ToString(), m_ListSensors[i].m_Address);
                                            m_DataGUI.Add(temp);
                                            break;
                                    }
                                    break;
                                case (int)clsTipologiaSensore.enTipologiaSensore.None:
                                    break;
                            }
                        }
                    }
                    // Returned once the loops end, even when no value produced a row.
                    return m_DataGUI;
                }
            }
            // Reached only for null or empty input. The list is new and already empty, so Clear
            // changes nothing and the caller gets an empty list.
            m_DataGUI.Clear();
            return m_DataGUI;
        }

    }
}
