/*
 * Holds one decoded sensor: its type code, family, address, measure counts and reading values.
 * SelezionaTipo reads only m_Type, m_Address and m_Values, and each value's index decides its
 * label.
 */
using System.Collections.Generic;

namespace Mitemex
{
    public class cls_Sensor
    {
        public int m_Type { get; set; }
        public int m_Family { get; set; }
        public int m_Address { get; set; }
        public int m_MeasureNumber { get; set; }
        public int m_MeasureDetected { get; set; }
        public List<double> m_Values { get; set; }

        public cls_Sensor(int _Type, int _Family,int _MeasureNumber, int _MeasureDetected, List<double> _Values, int _Address)
        {
            m_Type = _Type;
            m_Family = _Family;
            m_MeasureNumber = _MeasureNumber;
            m_MeasureDetected = _MeasureDetected;
            // The list is stored by reference, so later changes to it show through this sensor.
            m_Values = _Values;
            m_Address = _Address;
        }


    }
}
