using System;

namespace Mitemex
{
    /// <summary>
    /// Station's class
    /// </summary>
    public class clsStation: IEquatable<clsStation>
    {
        /// <summary>
        /// Station's code
        /// </summary>
        /// <value>The m_ device identifier.</value>
        public string m_DeviceId { get; set; }
        /// <summary>
        /// Station's description
        /// </summary>
        /// <value>The m_ description.</value>
        public string m_Description { get; set; }
        /// <summary>
        /// Is Station logged?
        /// </summary>
        /// <value><c>true</c> if m_ logged; otherwise, <c>false</c>.</value>
        public bool m_Logged { get; set; }
        /// <summary>
        /// Station's password
        /// </summary>
        /// <value>The m_ password.</value>
        public string m_Password { get; set; }
        /// <summary>
        /// Is it the default
        /// </summary>
        /// <value><c>true</c> if m_is default; otherwise, <c>false</c>.</value>
        public bool m_isDefault { get; set; }
        /// <summary>
        /// Last acees date
        /// </summary>
        /// <value>The m_ last access date.</value>
        public DateTime m_LastAccessDate { get; set; }
        /// <summary>
        /// Constrution of the class
        /// </summary>
        /// <param name="Id">Station'code.</param>
        /// <param name="Descr">Description.</param>
        /// <param name="Log">If set to <c>true</c> Station is logged.</param>
        /// <param name="pass">User Password.</param>
        /// <param name="isDefault">If set to <c>true</c> is default.</param>
        public clsStation(string Id, string Descr, bool Log, string pass, bool isDefault)
        {
            // Only the device id takes part in equality, so two stations with the same id but
            // different passwords or login state compare equal.
            m_DeviceId = Id;
            m_Description = Descr;
            // The last access date is not set here and stays at DateTime.MinValue until assigned.
            m_Logged = Log;
            m_Password = pass;
            m_isDefault = isDefault;
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns><c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(Object obj)
        {
            // A null argument is never equal to a station.
            if (obj == null)
                return false;

            // Any object that is not a station, including a subclass seen through a different
            // type, compares unequal.
            clsStation objAsPart = obj as clsStation;
            if (objAsPart == null)
                return false;
            else
                return Equals(objAsPart);
        }

        /// <summary>
        /// Equalses the specified other.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns></returns>
        public bool Equals(clsStation other)
        {
            if (other == null)
                return false;
            // Throws NullReferenceException if this station's device id is null; the comparison is
            // ordinal and case-sensitive. GetHashCode is not overridden, so hashed collections may
            // not treat equal stations as duplicates.
            return (this.m_DeviceId.Equals(other.m_DeviceId));
        }
    }
}
