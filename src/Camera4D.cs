using OpenTK;
using System;


namespace TKTest
{
	/// <summary>
	/// Поворот перед трансляцией:  a - угол 1-2,  b - угол 1-3,   f - угол 2-3
	/// 1               cc     -sa   0
	/// 1-4     MX(a) =  sa      cc   0
	///  V       (b, c) =  0      0    1
	/// 
	/// c               cb       0        sb
	/// 1-3     MY(b) =  0        1        0
	/// c               -sb       0        cb
	/// 
	///                      cf   sf   0         0
	/// 1         MZ+(f) =  -sf    cf     0         0
	/// +             (c, s) =  0     0      1         0
	/// z          0      0      0         1
	/// </summary>
	class Camera4D
	{
		Matrix4 m_view;
		double[,] m_matr;
		double m_FLen;
		
		public Camera4D()
		{
			m_view = Matrix4.LookAt(0f, 0f, 0, 0f, 0f, -1000000f, 0f, 1f, 0f);
			Restore();
		}
		/// <summary>4x4</summary>
		public double[,] Matr { get { return m_matr; } }
		public Matrix4 GetMatrix() { return m_view; }
		public void Shift(double _l)
		{
			for (int i = 0; i < 4; ++i)
				m_matr[4, i] += m_matr[3, i] * _l * m_FLen;
		}
		/// <summary>
		/// Поворот перед трансляцией:  a - угол 1-2,  b - угол 1-3,   f - угол 2-3
		/// 1               cc     -sa   0
		/// 1-4     MX(a) =  sa      cc   0
		///  V       (b, c) =  0      0    1
		/// 
		/// c               cb       0        sb
		/// 1-3     MY(b) =  0        1        0
		/// c               -sb       0        cb
		/// 
		///                      cf   sf   0         0
		/// 1         MZ+(f) =  -sf    cf     0         0
		/// +             (c, s) =  0     0      1         0
		/// z          0      0      0         1
		/// </summary>
		/// <param name="_x">rotation 1, axe number</param>
		/// <param name="_y">rotation 2, axe number</param>
		public void Rotate(double _d, int _x, int _y)
		{
			// The step is clamped to [-0.5, 0.5] and used as the sine, so one call turns by at
			// most 30 degrees; its cosine comes from sqrt(1 - s*s), e.g. 0.5 gives 0.866.
			_d = Math.Min(0.5, Math.Max(-0.5, _d));
			double hcos = Math.Sqrt(1 - _d * _d);
			for (int i = 0; i < 4; ++i)
			{
				// Rows _x and _y are mixed through a temporary because row _x is overwritten last
				// and its old value is still needed for row _y.
				double sav = m_matr[_x, i] * hcos - m_matr[_y, i] * _d;
				m_matr[_y, i] = m_matr[_x, i] * _d + m_matr[_y, i] * hcos;
				m_matr[_x, i] = sav;
			}
		}
		public void Scale(double _cf)
		{
			// The factor is clamped to [-0.5, 0.5], so one call changes m_FLen by 0.5 to 1.5 times
			// and never makes it zero or negative.
			_cf = Math.Min(0.5, Math.Max(-0.5, _cf));
			m_FLen *= (1 + _cf);
		}

		internal void Restore()
		{
			m_matr = new double[5, 4];
			for (int r = 0; r < 5; ++r)
				for (int c = 0; c < 4; ++c)
					m_matr[r, c] = r == c ? 1 : 0;
			// The rotations run before m_FLen is set and before Shift, so the shift follows the
			// rotated view axis with the final length.
			Rotate(0.4, 0, 3);
			Rotate(0.45, 1, 3);
			Rotate(0.5, 2, 3);
			m_FLen = 1e7;
			Shift(-1);
		}
	}
}
