/*
 * Draws one OpenGL view of the game and turns mouse input into camera moves or clicks. InitView
 * runs first: it sets GL state and lighting and creates the vertex buffer that Render refills each
 * frame with triangles and lines from CGame. Mouse down, move and up share the pressed-button
 * flags, last position and travelled distance. A release after little travel counts as a click,
 * which either swaps a figure (indicator view) or casts a ray from the camera into the scene.
 */
using System;
using OpenTK.Graphics.OpenGL;
using OpenTK;
using System.Drawing;

namespace TKTest
{
    class Scene3D : IScene
    {
        private int m_w, m_h;
        private double m_angle = Math.PI / 4;
        private Camera3D m_cam;

        private CGame m_game;
        private int m_id;	// 0 - main, 1 - indicator

        private bool m_mouseLeftPressed = false;
        private bool m_mouseRightPressed = false;
        private int m_lastMouseX, m_lastMouseY;
        private KButtons m_lastMouseKBtn;
        /// <summary>
        /// Total pixel travel, summed as |dx|+|dy|, below which a press and release count as a
        /// click rather than a drag.
        /// </summary>
        private const int MOUSE_WAY_LIMIT = 6;
        private int m_mouseWay;

        uint[] m_vbo = new uint[1];

        public Scene3D(CGame _game, int _id)
        {
            m_game = _game;
            m_id = _id;
            m_cam = new Camera3D((_id == 0) ? 20 : 4);
        }

        public void InitView(int _w, int _h)
        {
            GL.ClearColor(Color.Black);
            GL.Enable(EnableCap.DepthTest);
            GL.Enable(EnableCap.CullFace);
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.Enable(EnableCap.AlphaTest);
            GL.DepthFunc(DepthFunction.Less);
            GL.ClearDepth(1);	// Set background depth to farthest

            m_w = _w;
            m_h = _h;
            SetupViewport();
            GL.EnableClientState(EnableCap.ColorArray);
            GL.EnableClientState(EnableCap.NormalArray);
            GL.EnableClientState(EnableCap.VertexArray);
            SetLight();
            GL.GenBuffers(1, m_vbo);
        }

        public void SetSize(int _w, int _h)
        {
            m_w = _w;
            m_h = _h;
            SetupViewport();
        }

        internal void MouseDown(bool _qleft, int _x, int _y, KButtons _kbd)
        {
            if (_qleft)
                m_mouseLeftPressed = true;
            else
                m_mouseRightPressed = true;
            if (m_mouseLeftPressed)
                _kbd = _kbd | KButtons.M_LEFT;
            if (m_mouseRightPressed)
                _kbd = _kbd | KButtons.M_RIGHT;
            m_lastMouseX = _x;
            m_lastMouseY = _y;
            m_lastMouseKBtn = _kbd;
            m_mouseWay = 0;
        }

        internal void MouseLeave()
        {
            m_mouseRightPressed = m_mouseLeftPressed = false;
        }

        internal void MouseMove(int _x, int _y, KButtons _kbd)
        {
            if (!m_mouseRightPressed && !m_mouseLeftPressed)
                return;

            if (m_mouseLeftPressed)
                _kbd |= KButtons.M_LEFT;
            if (m_mouseRightPressed)
                _kbd |= KButtons.M_RIGHT;

            int dx = _x - m_lastMouseX;
            int dy = _y - m_lastMouseY;

            // Example: moves of (3,1) then (-2,0) give 6, which already reaches the limit, so the
            // release will not be a click.
            m_mouseWay += Math.Abs(dx) + Math.Abs(dy);
            ProcessMouseMove(_kbd, _x, _y, dx, dy);

            m_lastMouseY = _y;
            m_lastMouseX = _x;
        }

        internal void MouseUp(bool _qleft, int _x, int _y, KButtons _kbd)
        {
            // A release of a button this scene never saw pressed is ignored; any accepted release
            // clears both flags.
            if (_qleft && !m_mouseLeftPressed || !_qleft && !m_mouseRightPressed)
                return;

            if (m_mouseLeftPressed)
                _kbd |= KButtons.M_LEFT;
            if (m_mouseRightPressed)
                _kbd |= KButtons.M_RIGHT;

            if (m_mouseWay < MOUSE_WAY_LIMIT)
                ProcessMouseClick(_kbd, _x, _y);

            m_mouseLeftPressed = m_mouseRightPressed = false;
        }

        public void ProcessMouseMove(KButtons _btns, int _x0, int _y0, int _dx, int _dy)
        {
            double hx, hy;
            // Deltas are divided by viewport height: a right drag of the full height gives m_angle
            // (about 0.785), other drags give 3; Camera3D.Rotate clamps each value to ±0.5.
            if (_btns == KButtons.M_RIGHT)
            {
                hx = _dx * m_angle / m_h;
                hy = _dy * m_angle / m_h;
            }
            else
            {
                hx = _dx * 3.0 / m_h;
                hy = _dy * 3.0 / m_h;
            }
            ProcessMouseMoveF(_btns, hx, hy);
        }

        public void ProcessMouseClick(KButtons _btns, int _x, int _y)
        {
            if (m_id == 1)
            {
                m_game.SwapFig();
                return;
            }

            // Window pixels to normalized device coordinates, with y flipped: the center (w/2,
            // h/2) maps to (0,0), the top-left corner to (-1,1).
            float hx = (float)(2.0 * _x / m_w - 1);
            float hy = (float)(1 - 2.0 * _y / m_h);
            Matrix4 Proj, MV;
            // Reads the matrices still loaded in GL state: the projection from SetupViewport and
            // the camera matrix from the last Render.
            GL.GetFloat(GetPName.ProjectionMatrix, out Proj);
            GL.GetFloat(GetPName.ModelviewMatrix, out MV);
            // OpenTK multiplies row vectors, so MV then Proj maps world to clip space; the inverse
            // takes the point at NDC depth 0 back to world, and after dividing by W, that point
            // minus the camera position is the ray direction.
            Matrix4 m = Matrix4.Mult(MV, Proj);
            m.Invert();
            Vector4 p = Vector4.Transform(new Vector4(hx, hy, 0, 1), m);
            Vector3 pos = m_cam.Pos;
            Vector3 dr = new Vector3(p.X / p.W - pos.X, p.Y / p.W - pos.Y, p.Z / p.W - pos.Z);
            m_game.ProcessClick(pos, dr);
        }

        internal void ProcessMouseMoveF(KButtons _btns, double hx, double hy)
        {
            switch (_btns)
            {
                // Left drag orbits: step to the target, turn, step back, so the camera circles the
                // point it looks at.
                case KButtons.M_LEFT:	// Left
                    m_cam.Shift(1);
                    m_cam.Rotate(-hx, 1, 0);
                    m_cam.Rotate(-hy, 2, 0);
                    m_cam.Shift(-1);
                    return;
                // Ctrl with left drag zooms: the step back after Scale uses the new distance, so
                // the camera ends nearer to or farther from the same target.
                case KButtons.M_LEFT | KButtons.K_CTRL:
                    m_cam.Shift(1);
                    m_cam.Scale(hy);
                    m_cam.Shift(-1);
                    return;
                // Right drag turns the camera in place. Any other button or key combination
                // matches no case and does nothing.
                case KButtons.M_RIGHT:	// Right
                    m_cam.Rotate(hx, 1, 0);
                    m_cam.Rotate(hy, 2, 0);
                    return;
            }	// switch
        }

        public void RestoreView()
        {
            m_cam.Restore();
        }

        public void Render()
        {
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();
            // Set while the modelview is identity, so the light position is in eye coordinates and
            // moves with the camera.
            GL.Light(LightName.Light0, LightParameter.Position, new float[] { 2.0f, 3.0f, -10.0f, 1.0f });
            Matrix4 m = m_cam.GetMatrix();
            GL.LoadMatrix(ref m);
            DrawMesh();
            m_game.SetMatrix(m_id, m);
        }

        // Light0 - main scene
        private void SetLight()
        {
            GL.Light(LightName.Light0, LightParameter.Position, new float[] { 2.0f, 3.0f, -10, 1 });
            GL.Light(LightName.Light0, LightParameter.Ambient, new float[] { 0.3f, 0.3f, 0.3f, 0.2f });
            GL.Light(LightName.Light0, LightParameter.Diffuse, new float[] { 1, 1, 1, 0.2f });
            GL.Light(LightName.Light0, LightParameter.Specular, new float[] { 1, 1, 1, 0.2f });

            GL.LightModel(LightModelParameter.LightModelAmbient, new float[] { 0.2f, 0.2f, 0.2f, 0.2f });
            GL.LightModel(LightModelParameter.LightModelTwoSide, 0);
            GL.LightModel(LightModelParameter.LightModelLocalViewer, 1);
            GL.LightModel(LightModelParameter.LightModelColorControl, (float)LightModelColorControl.SeparateSpecularColor);

            GL.Enable(EnableCap.Lighting);
            GL.Enable(EnableCap.Light0);
            // With ColorMaterial, the per-vertex colors from the buffer drive the front-face
            // ambient and diffuse material.
            GL.Enable(EnableCap.ColorMaterial);
            GL.ShadeModel(ShadingModel.Smooth);
            GL.ColorMaterial(MaterialFace.Front, ColorMaterialParameter.AmbientAndDiffuse);
        }

        private void SetupViewport()
        {
            GL.Viewport(0, 0, m_w, m_h);
            float ar = m_w / (float)m_h;
            Matrix4 Proj = Matrix4.CreatePerspectiveFieldOfView((float)m_angle, ar, 0.1f, 100);
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadMatrix(ref Proj);
        }

        private void DrawMesh()
        {
            if (m_game == null) return;
            int nq, nt;
            // The returned array holds nq triangles (3 vertices each) followed by nt lines (2
            // vertices each).
            MyVertex[] mv = m_game.GetBuffer(m_cam.Pos, m_cam.Dir, m_id, out nq, out nt);
            int size = MyVertex.SizeInBytes;
            GL.BindBuffer(BufferTarget.ArrayBuffer, m_vbo[0]);
            // With the buffer bound, the pointers are byte offsets into it that match MyVertex:
            // color at 0, normal at 4, position at 16, stride 28.
            GL.ColorPointer(4, ColorPointerType.UnsignedByte, MyVertex.SizeInBytes, (IntPtr)0);
            GL.NormalPointer(NormalPointerType.Float, MyVertex.SizeInBytes, (IntPtr)4);
            GL.VertexPointer(3, VertexPointerType.Float, MyVertex.SizeInBytes, (IntPtr)16);
            // Example: nq = 2 and nt = 1 give 8 vertices and 224 bytes; the lines start at vertex
            // 6.
            int vcount = 3 * nq + 2 * nt;
            // The first call reallocates the buffer without data, and the second uploads this
            // frame's vertices.
            GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(size * vcount), (IntPtr)0, BufferUsageHint.StreamDraw);
            GL.BufferData<MyVertex>(BufferTarget.ArrayBuffer, (IntPtr)(size * vcount), mv, BufferUsageHint.StreamDraw);
            if (nq != 0)
                GL.DrawArrays(BeginMode.Triangles, 0, 3 * nq);
            if (nt != 0)
                GL.DrawArrays(BeginMode.Lines, 3 * nq, 2 * nt);
            GL.Finish();
        }
    }   // class Scene3D

    public struct MyVertex
    {
        /// <summary>
        /// Four color bytes, then two 12-byte float vectors, in field order; the pointer offsets in
        /// Scene3D depend on this layout.
        /// </summary>
        public static int SizeInBytes = (4 + 12 + 12);
        public byte R, G, B, A;
        public Vector3 Normal;
        public Vector3 Position;

        public MyVertex(ref V3 v, ref V3 n, Color col)
        {
            Position = new Vector3((float)v.X, (float)v.Y, (float)v.Z);
            Normal = new Vector3((float)n.X, (float)n.Y, (float)n.Z);
            R = col.R; G = col.G; B = col.B; A = col.A;
        }

    };  // struct MyVertex
}
