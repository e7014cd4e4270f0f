/*
 * A serializable value type that stores a box as an origin and a size. Two volumes are equal when
 * both vectors match under Vector3 ==, and the hash combines the hashes of the two vectors.
 */
using System;
using UnityEngine;

namespace SimpleLightProbePlacer
{
    [Serializable]
    public struct Volume
    {
        [SerializeField] private Vector3 m_origin;
        [SerializeField] private Vector3 m_size;

        public Volume(Vector3 origin, Vector3 size)
        {
            m_origin = origin;
            m_size = size;
        }

        public Vector3 Origin
        {
            get { return m_origin; }
        }

        public Vector3 Size
        {
            get { return m_size; }
        }

        #region Overrides

        public bool Equals(Volume other)
        {
            // Unity's Vector3 == compares with a small tolerance, so nearly equal volumes count as
            // equal.
            return Origin == other.Origin && Size == other.Size;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // Returns false for null or a boxed value of any other type, instead of throwing on
            // the cast.
            return obj is Volume && Equals((Volume)obj);
        }

        public override int GetHashCode()
        {
            // Multiplying the origin hash by 397 before the XOR means that swapping origin and
            // size usually gives a different hash.
            return Origin.GetHashCode() * 397 ^ Size.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("Origin: {0}, Size: {1}", Origin, Size);
        }

        #endregion

        #region Operators

        public static bool operator ==(Volume left, Volume right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Volume left, Volume right)
        {
            return !left.Equals(right);
        }     

        #endregion
    }
}
