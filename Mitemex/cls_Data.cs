/*
 * Holds one timestamped raw record: a version, a type and a byte array of measures, stored by
 * reference.
 */
using System;

namespace Mitemex
{
    public class cls_Data
    {
        public DateTime m_TimeStamp { get; set; }
        public int m_Version { get; set; }
        public int m_Type { get; set; }
        public byte[] m_MeasuresByte { get; set; }

        public cls_Data(DateTime Time, int Ver,byte[] Measur)
        {
            m_TimeStamp = Time;
            m_Version = Ver;
            m_MeasuresByte = Measur;
        }
    }
}
