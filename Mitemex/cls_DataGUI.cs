/*
 * Holds one display row: name, unit, icon file, location, and a FormattedString value that shows
 * the number large, bold and black and the unit small and gray. One constructor fills the row from
 * explicit strings, as SelezionaTipo does. SetValues instead takes a numeric type code and derives
 * the name, unit and icon from it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Mitemex
{
    public class cls_DataGUI
    {
        public string m_Name { get; set; }
        public string m_Type { get; set; }
        public FormattedString m_Value { get; set; }
        public string m_Icon { get; set; }
        public string m_Location { get; set; }

        public int m_Address { get; set; }
        /// <summary>
        /// Leaves the strings and m_Value null and m_Address at 0; SetValues fills every field
        /// except m_Address.
        /// </summary>
        public cls_DataGUI()
        {

        }

        /// <summary>
        /// The unit goes into m_Type and also, after a space, into the gray span, so a value of
        /// "21.5" with type "'C" displays as 21.5 'C.
        /// </summary>
        public cls_DataGUI(string name,string type,string icon,string location,string value,int address)
        {
            m_Address = address;
            m_Name = name;
            m_Type = type;
            m_Icon = icon;
            m_Location = location;
            m_Value = "";
            m_Value.Spans.Add((new Span { Text = value, FontAttributes = FontAttributes.Bold, Font = Font.SystemFontOfSize(32), ForegroundColor = Color.Black }));
            m_Value.Spans.Add((new Span { Text = " " + type, Font = Font.SystemFontOfSize(12), ForegroundColor = Color.Gray }));
        }

        /// <summary>
        /// The switch uses typeCode, which takes Type; the property m_Type receives the unit of
        /// that code.
        /// </summary>
        public void SetValues(string location, int Type, double value,int typeCode)
        {
            // A location longer than 17 characters is cut to 16 and given "..". An 18-character
            // location becomes 16 characters plus two dots, while a 17-character one is kept
            // whole.
            m_Location = location;
            if(m_Location.Length>17)
            {
                m_Location = m_Location.Remove(16);
                m_Location += "..";
            }
            typeCode = Type;
            // A new FormattedString replaces the old one, so repeated calls do not pile up spans.
            m_Value = "";
            // The value is shown with plain ToString and is not rounded, unlike the temperature
            // rows built by SelezionaTipo.
            m_Value.Spans.Add((new Span { Text = value.ToString(), FontAttributes = FontAttributes.Bold, Font = Font.SystemFontOfSize(32), ForegroundColor = Color.Black }));
            string Result="";
            // Codes 0 to 9 follow the same order as the External readings in SelezionaTipo.
            switch (typeCode)
            {
                case 0:
                    Result = "dB";
                    m_Icon = "SmallNoise.png";
                    m_Name = "Noise";
                    break;
                case 1:
                    Result = "lx";
                    m_Icon = "SmallLux.png";
                    m_Name = "Lux";
                    break;
                case 2:
                    Result = "UV";
                    m_Icon = "SmallUV.png";
                    m_Name = "Uv";
                    break;
                case 3:
                    Result = "'C";
                    m_Icon = "SmallTemperature.png";
                    m_Name = "Temperature";
                    break;
                case 4:
                    Result = "mb";
                    m_Icon = "SmallPressure.png";
                    m_Name = "Pressure";
                    break;
                case 5:
                    Result = "%";
                    m_Icon = "SmallHumidity.png";
                    m_Name = "Humidity";
                    break;
                case 6:
                    Result = "IAQ";
                    m_Icon = "SmallAirQuality.png";
                    m_Name = "Air Quality";
                    break;
                case 7:
                    Result = "ppm";
                    m_Icon = "SmallCO2.png";
                    m_Name = "CO2";
                    break;
                case 8:
                    Result = "ppb";
                    m_Icon = "SmallVOC.png";
                    m_Name = "VOC";
                    break;
                case 9:
                    Result = "ppm";
                    m_Icon = "SmallCO.png";
                    m_Name = "CO";
                    break;
                // Any other code, including a negative one, still yields a row, labelled Not Set
                // and using the lux icon.
                default:
                    Result = "Not Set";
                    m_Icon = "SmallLux.png";
                    m_Name = "Not Set";
                    break;
            }
            m_Value.Spans.Add((new Span { Text = " " + Result, Font = Font.SystemFontOfSize(12), ForegroundColor = Color.Gray }));
            // m_Type ends up holding the unit text, not the code.
            m_Type = Result;
        }
    }
}
