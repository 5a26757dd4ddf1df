/*
 * Timestamped value paired with a raw quality code. It can be built from a Windows file time, from
 * a DateTime or empty. Equality compares date, value and quality, while the hash mixes only date
 * and quality.
 */
using System;

namespace Milavik.Collecteur
{
    /// <summary>
    /// Description résumée de Evolution.
    /// </summary>
    [Serializable]
    public class Evolution
    {
        /// <summary>
        /// The class stores quality as a raw short, so values outside these three levels are
        /// accepted as they are.
        /// </summary>
        public enum eQuality : short
        {
            Bad = 0x00,
            Uncertain = 0x40,
            Good = 0xC0
        };
        private DateTime _Date;
        private object _Value;
        private short _Quality;

        public Evolution(long Date, object Value, short quality)
        {
            // FromFileTime reads 100-nanosecond ticks counted from 1601 UTC and converts them to
            // local time.
            _Date = System.DateTime.FromFileTime(Date);
            _Value = Value;
            _Quality = quality;
        }

        public Evolution(System.DateTime date, object value, short quality)
        {
            _Date = date;
            _Value = value;
            _Quality = quality;
        }

        public Evolution()
        {
            // _Quality keeps its default of 0, the same number as eQuality.Bad.
            _Date = new DateTime();
            _Value = null;
        }

        public System.DateTime Date
        {
            get { return _Date; }
            set { _Date = value; }
        }
        public object value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        public short Quality
        {
            get { return _Quality; }
            set { _Quality = value; }
        }

        public override string ToString()
        {
            return string.Format("Valeur={0}  Date={1}  Qualité={2}", 
                _Value == null ? "null" : _Value, 
                _Date, 
                _Quality);
        }

        public override bool Equals(object obj)
        {
            Evolution EvoCompare = obj as Evolution;

            // An instance whose value is null equals only itself.
            if (Object.ReferenceEquals(EvoCompare, this))
                return true;
            // A null value on the other instance never compares equal, which also keeps the Equals
            // call below from running on null.
            if ( (EvoCompare == null) || (EvoCompare._Value == null) )
                return false;

            return (EvoCompare._Date.Equals(this._Date) 
                && EvoCompare._Value.Equals(this._Value) 
                && EvoCompare._Quality.Equals(this._Quality));
        }

        public override int GetHashCode()
        {
            // Date and quality are both compared by Equals, so instances that are equal always get
            // equal hashes.
            return _Date.GetHashCode() ^ _Quality;
        }
    }
}
