/*
 * Holds a look-at camera as a position, an orthonormal basis and a distance to its target, and
 * builds the OpenGL view matrix from them. Shift and Rotate rebuild the matrix through SetView;
 * Scale only changes the distance.
 */
using System;
using OpenTK;

namespace TKTest
{
    class Camera3D
    {
        private Vector3 m_pos;
        /// <summary>
        /// Index 0 is the view direction and index 2 the up vector given to LookAt.
        /// </summary>
        private Vector3[] m_basis;
        private double m_FLen;
        private double m_FLen0;

        private Matrix4 m_view;

        public Camera3D(double _flen)
        {
            m_FLen0 = _flen;
            Restore();
        }

        public Vector3 Pos { get { return m_pos; } }
        public Vector3 Dir { get { return m_basis[0]; } }

        public Matrix4 GetMatrix()
        {
            return m_view;
        }

        public void Shift(double _l)
        {
            m_pos += m_basis[0] * (float)(_l * m_FLen);
            SetView();
        }

        /// <summary>
        /// _d acts as the sine of the turn, clamped to ±0.5 (30 degrees), and basis vectors _x and
        /// _y turn together in their plane, so the basis stays orthonormal.
        /// </summary>
        public void Rotate(double _d, int _x, int _y)
        {
            if (_d > 0.5)
                _d = 0.5;
            else if (_d < -0.5)
                _d = -0.5;
            double hcos = Math.Sqrt(1 - _d * _d);
            Vector3 v = m_basis[_x] * (float)hcos - m_basis[_y] * (float)_d;
            m_basis[_y] = m_basis[_y] * (float)hcos + m_basis[_x] * (float)_d;
            m_basis[_x] = v;
            SetView();
        }

        public void Scale(double _cf)
        {
            if (_cf > 1)
                _cf = 1;
            else if (_cf < -0.5)
                _cf = -0.5;
            m_FLen *= 1 + _cf;
        }

        internal void Restore()
        {
            Vector3 nrm = new Vector3(-0.7f, -0.8f, -0.5f);
            nrm.Normalize();
            m_pos = nrm;
            // The camera starts at distance m_FLen0 behind the origin, so its target starts at the
            // origin.
            m_pos.Mult((float)-m_FLen0);
            m_FLen = m_FLen0;

            Vector3 xrt = new Vector3(nrm.Y, -nrm.X, 0);
            xrt.Normalize();
            Vector3 yrt = Vector3.Cross(xrt, nrm);
            m_basis = new Vector3[] { nrm, xrt, yrt };
            SetView();
        }

        private void SetView()
        {
            Vector3 target = m_pos + m_basis[0] * (float)m_FLen;
            m_view = Matrix4.LookAt(m_pos, target, m_basis[2]);
        }
    }
}
