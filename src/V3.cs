/*
 * A double-precision 3D vector with in-place scaling and normalization, dot and cross products,
 * and conversion of coordinates to float for OpenGL.
 */
using System;
using OpenTK;

namespace TKTest
{
    public struct V3
    {
        double m_x, m_y, m_z;	// Vector internal coords

        public V3(double x, double y, double z)
        {
            m_x = x; m_y = y; m_z = z;
        }

        // Must be far from max limit, but not too close to 0.
        static double pyth(double x, double y, double z)
        {
            return Math.Sqrt(x * x + y * y + z * z);
        }

        public double Length()         // length
        {
            return pyth(m_x, m_y, m_z);
        }

        public double Dist(ref V3 v)
        {
            return pyth(m_x - v.m_x, m_y - v.m_y, m_z - v.m_z);
        }

        /// <summary>
        /// A zero vector is left unchanged instead of dividing by zero.
        /// </summary>
        public void Norm()         // set length to 1
        {
            double hlen = Length();
            if (hlen != 0)
                NMul(1 / hlen);
        }

        public void NMul(double cf)
        {
            m_x *= cf;
            m_y *= cf;
            m_z *= cf;
        }

        public void AddMul(ref V3 v, double cf)
        {
            m_x += cf * v.m_x;
            m_y += cf * v.m_y;
            m_z += cf * v.m_z;
        }

        /// <summary>
        /// Dot product; the Vector3 overload mixes in float coordinates.
        /// </summary>
        public double CProd(ref V3 v)
        {
            return m_x * v.m_x + m_y * v.m_y + m_z * v.m_z;
        }

        public double CProd(ref Vector3 v)
        {
            return m_x * v.X + m_y * v.Y + m_z * v.Z;
        }

        /// <summary>
        /// Cross product this × v.
        /// </summary>
        public V3 VProd(ref V3 v)
        {
            return new V3(m_y * v.m_z - m_z * v.m_y, m_z * v.m_x - m_x * v.m_z, m_x * v.m_y - m_y * v.m_x);
        }

        /// <summary>
        /// Subtracts the component along v, then normalizes; the projection is exact only when v
        /// has unit length. Example: (1,1,0) with v = (1,0,0) becomes (0,1,0).
        /// </summary>
        public void Ort(ref V3 v)
        {
            AddMul(ref v, -CProd(ref v));
            Norm();
        }

        // (a,c,b) - normal to the plane of a, b, c
        // With directions OpenGL uses - to the viewer
        public static V3 GetNormal(ref V3 a, ref V3 c, ref V3 b)
        {
            // The normal is (b − a) × (c − a), normalized. Example: a = (0,0,0), b = (1,0,0), c =
            // (0,1,0) gives (0,0,1); note the argument order a, c, b.
            double bax = b.X - a.X, bay = b.Y - a.Y, baz = b.Z - a.Z;	// b - a
            double cax = c.X - a.X, cay = c.Y - a.Y, caz = c.Z - a.Z;	// c - a
            V3 v = new V3(bay * caz - baz * cay,baz * cax - bax * caz,bax * cay - bay * cax);
            v.Norm();
            return v;
        }

        public float Xf { get { return (float)m_x; } }
        public float Yf { get { return (float)m_y; } }
        public float Zf { get { return (float)m_z; } }

        public double X { get { return m_x; } }
        public double Y { get { return m_y; } }
        public double Z { get { return m_z; } }
    }   // struct V3
}
