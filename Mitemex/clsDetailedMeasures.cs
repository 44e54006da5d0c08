/*
 * Holds detailed measures as a list of sensor snapshots, each a list of cls_Sensor, beside a list
 * of timestamps. Nothing here keeps the two lists the same length.
 */
using System;
using System.Collections.Generic;

namespace Mitemex
{
    public partial class clsDetailedMeasures
    {
        public List<List<cls_Sensor>> Measures { get; set; }
        public List<DateTime> MeasuresTimestamp { get; set; }

        /// <summary>
        /// Starts both lists empty so that items can be added at once.
        /// </summary>
        public clsDetailedMeasures()
        {
            Measures = new List<List<cls_Sensor>>();
            MeasuresTimestamp = new List<DateTime>();
        }
        /// <summary>
        /// The arguments are kept by reference and may be null.
        /// </summary>
        public clsDetailedMeasures(List<List<cls_Sensor>> _measures,List<DateTime> _measuresTimestamp)
        {
            Measures = _measures;
            MeasuresTimestamp = _measuresTimestamp;
        }
    }
}
