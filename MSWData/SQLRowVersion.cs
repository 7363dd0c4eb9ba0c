using System;

namespace MSWData
{
    /// <summary>
    /// A SQL Server row version. Two versions are equal when their bytes are, and they are ordered
    /// by the bytes read as an unsigned big-endian number.
    /// </summary>
    public class SQLRowVersion : IComparable<SQLRowVersion>, IComparable
    {
        public SQLRowVersion(byte[] value)
        {
            bytevalue = value;
        }

        public byte[] bytevalue { get; }

        public static implicit operator SQLRowVersion(byte[] value)
        {
            return value == null ? null : new SQLRowVersion(value);
        }

        public static implicit operator byte[](SQLRowVersion value)
        {
            return value?.bytevalue;
        }

        public int CompareTo(SQLRowVersion other)
        {
            if ((object)other == null) return 1;

            // Vodeće nule ne menjaju vrednost, pa se porede samo značajni bajtovi.
            int i = 0, j = 0;
            while (i < bytevalue.Length && bytevalue[i] == 0) i++;
            while (j < other.bytevalue.Length && other.bytevalue[j] == 0) j++;

            int cmp = (bytevalue.Length - i).CompareTo(other.bytevalue.Length - j);
            for (; cmp == 0 && i < bytevalue.Length; i++, j++)
            {
                cmp = bytevalue[i].CompareTo(other.bytevalue[j]);
            }

            return cmp;
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as SQLRowVersion);
        }

        public override bool Equals(object obj)
        {
            return obj is SQLRowVersion other && CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (byte b in bytevalue)
            {
                // Vodeće nule se preskaču, kao u CompareTo.
                if (hash != 17 || b != 0) hash = hash * 31 + b;
            }

            return hash;
        }

        public static bool operator ==(SQLRowVersion v1, SQLRowVersion v2)
        {
            return ReferenceEquals(v1, v2) || ((object)v1 != null && v1.Equals(v2));
        }

        public static bool operator !=(SQLRowVersion v1, SQLRowVersion v2)
        {
            return !(v1 == v2);
        }
    }
}
