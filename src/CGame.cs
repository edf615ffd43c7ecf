using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OpenTK;

namespace TKTest
{
    /// <summary>
    /// A board of 3x3x3 cells around the origin; a click fills an empty cell with the current figure.
    /// </summary>
    internal class CGame
    {
        private const int N = 3;
        private const double STEP = 3;          // distance between cell centres
        private const double HALF = 1;          // half the edge of a board cube
        private const double IND_HALF = 0.6;    // half the edge of the indicator cube

        // Corners of a cube: bit 0 is x, bit 1 y, bit 2 z (0 - minus, 1 - plus)
        // Faces: 4 corners each, counter-clockwise seen from outside
        private static readonly int[] s_faces = { 0, 4, 6, 2, 1, 3, 7, 5, 0, 1, 5, 4, 2, 6, 7, 3, 0, 2, 3, 1, 4, 5, 7, 6 };

        // 0 - empty frame, 1 and 2 - the two figures
        private static readonly Color[] s_colors = { Color.Gray, Color.FromArgb(160, Color.Red), Color.FromArgb(160, Color.Blue) };

        private int[] m_cells = new int[N * N * N];  // 0 - empty, else the figure
        private int m_fig = 1;                       // the figure that a click places
        private Matrix4[] m_matr = new Matrix4[2];   // last matrix of each view

        public MyVertex[] GetBuffer(Vector3 _pos, Vector3 _dir, int _id, out int _nq, out int _nt)
        {
            List<MyVertex> tris = new List<MyVertex>();
            List<MyVertex> lines = new List<MyVertex>();
            if (_id == 1)
                AddCube(tris, new V3(0, 0, 0), IND_HALF, s_colors[m_fig]);
            else
            {
                // Solid cubes far to near along the view, so blending shows the far ones through
                // the near ones
                IEnumerable<int> taken = Enumerable.Range(0, m_cells.Length).Where(k => m_cells[k] != 0)
                    .OrderByDescending(k => Centre(k).CProd(ref _dir));
                foreach (int k in taken)
                    AddCube(tris, Centre(k), HALF, s_colors[m_cells[k]]);
                V3 nrm = new V3(-_dir.X, -_dir.Y, -_dir.Z);
                nrm.Norm();
                for (int k = 0; k < m_cells.Length; ++k)
                    if (m_cells[k] == 0)
                        AddFrame(lines, Centre(k), nrm);
            }
            _nq = tris.Count / 3;
            _nt = lines.Count / 2;
            tris.AddRange(lines);
            return tris.ToArray();
        }

        public void ProcessClick(Vector3 _pos, Vector3 _dr)
        {
            // The nearest cube that the ray _pos + t*_dr, t >= 0, enters
            int hit = -1;
            double hitT = double.MaxValue;
            for (int k = 0; k < m_cells.Length; ++k)
            {
                V3 c = Centre(k);
                double[] cc = { c.X, c.Y, c.Z };
                double tin = double.MinValue, tout = double.MaxValue;
                for (int a = 0; a < 3; ++a)
                {
                    double t1 = (cc[a] - HALF - _pos[a]) / _dr[a];
                    double t2 = (cc[a] + HALF - _pos[a]) / _dr[a];
                    tin = Math.Max(tin, Math.Min(t1, t2));
                    tout = Math.Min(tout, Math.Max(t1, t2));
                }
                if (tin <= tout && tout >= 0 && tin < hitT)
                {
                    hit = k;
                    hitT = tin;
                }
            }
            if (hit >= 0 && m_cells[hit] == 0)
                m_cells[hit] = m_fig;
        }

        public void SwapFig()
        {
            m_fig = 3 - m_fig;
        }

        public void SetMatrix(int _id, Matrix4 _m)
        {
            m_matr[_id] = _m;
        }

        private static V3 Centre(int _k)
        {
            return new V3(STEP * (_k % N - 1), STEP * (_k / N % N - 1), STEP * (_k / (N * N) - 1));
        }

        private static V3 Corner(V3 _c, double _h, int _i)
        {
            return new V3(_c.X + ((_i & 1) != 0 ? _h : -_h), _c.Y + ((_i & 2) != 0 ? _h : -_h), _c.Z + ((_i & 4) != 0 ? _h : -_h));
        }

        // 6 faces of 2 triangles each, normals out
        private static void AddCube(List<MyVertex> _buf, V3 _c, double _h, Color _col)
        {
            for (int f = 0; f < s_faces.Length; f += 4)
            {
                V3 a = Corner(_c, _h, s_faces[f]), b = Corner(_c, _h, s_faces[f + 1]);
                V3 c = Corner(_c, _h, s_faces[f + 2]), d = Corner(_c, _h, s_faces[f + 3]);
                V3 n = V3.GetNormal(ref a, ref c, ref b);
                foreach (V3 v in new V3[] { a, b, c, a, c, d })
                {
                    V3 p = v;
                    _buf.Add(new MyVertex(ref p, ref n, _col));
                }
            }
        }

        // 12 edges: the corner pairs that differ in one coordinate
        private static void AddFrame(List<MyVertex> _buf, V3 _c, V3 _n)
        {
            for (int i = 0; i < 8; ++i)
                for (int bit = 1; bit < 8; bit <<= 1)
                    if ((i & bit) == 0)
                    {
                        V3 a = Corner(_c, HALF, i), b = Corner(_c, HALF, i | bit);
                        _buf.Add(new MyVertex(ref a, ref _n, s_colors[0]));
                        _buf.Add(new MyVertex(ref b, ref _n, s_colors[0]));
                    }
        }
    }
}
