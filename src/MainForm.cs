/*
 * Builds a window with two OpenGL controls over one CGame: a board view that fills the window and
 * a 160x160 indicator view, each driven by its own Scene3D. AddView wires each control's load,
 * resize, paint and mouse events to its scene, and makes that control's context current before any
 * GL work. Releasing a mouse button on either view invalidates both views, so a change made
 * through one view shows in the other too. The Home key restores every scene's view and redraws
 * both.
 */
using System.Drawing;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace TKTest
{
    /// <summary>The board view filling the window and the indicator view in its top-right corner</summary>
    internal class MainForm : Form
    {
        private CGame m_game = new CGame();
        private Scene3D[] m_scenes;     // 0 - main, 1 - indicator
        private GLControl[] m_views;

        public MainForm()
        {
            Text = "TKTest";
            ClientSize = new Size(800, 600);
            KeyPreview = true;
            // Both scenes hold the same m_game, so game state changed through one view is what the
            // other view draws.
            m_scenes = new Scene3D[] { new Scene3D(m_game, 0), new Scene3D(m_game, 1) };
            m_views = new GLControl[] { new GLControl(), new GLControl() };
            m_views[0].Dock = DockStyle.Fill;
            // With the 800x600 client size this places the indicator at x 640..800, y 0..160; the
            // right anchor keeps it in that corner when the window is resized.
            m_views[1].SetBounds(ClientSize.Width - 160, 0, 160, 160);
            m_views[1].Anchor = AnchorStyles.Top | AnchorStyles.Right;
            // The indicator is added first, so it stays on top of the main view
            AddView(m_views[1], m_scenes[1]);
            AddView(m_views[0], m_scenes[0]);
            KeyDown += (s, e) =>
            {
                // KeyPreview set above lets the form see this key even while a GL control has
                // focus.
                if (e.KeyCode != Keys.Home)
                    return;
                foreach (Scene3D scene in m_scenes)
                    scene.RestoreView();
                Redraw();
            };
        }

        private void AddView(GLControl _view, Scene3D _scene)
        {
            _view.Load += (s, e) =>
            {
                _view.MakeCurrent();
                _scene.InitView(_view.Width, _view.Height);
                // Resizes only once the view has its context
                _view.Resize += (s2, e2) =>
                {
                    _view.MakeCurrent();
                    _scene.SetSize(_view.Width, _view.Height);
                    _view.Invalidate();
                };
            };
            _view.Paint += (s, e) =>
            {
                _view.MakeCurrent();
                // Both buffers are cleared here, before the scene draws.
                GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                _scene.Render();
                _view.SwapBuffers();
            };
            // Any button other than left, such as right or middle, reaches the scene as false.
            _view.MouseDown += (s, e) => _scene.MouseDown(e.Button == MouseButtons.Left, e.X, e.Y, Kbd());
            _view.MouseMove += (s, e) =>
            {
                // Moving with no button held is ignored, so only drags reach the scene.
                if (e.Button == MouseButtons.None)
                    return;
                _scene.MouseMove(e.X, e.Y, Kbd());
                _view.Invalidate();
            };
            _view.MouseUp += (s, e) =>
            {
                // A click on the main view reads the OpenGL matrices of its context
                _view.MakeCurrent();
                _scene.MouseUp(e.Button == MouseButtons.Left, e.X, e.Y, Kbd());
                // Both views are invalidated, not just this one, because a click can change the
                // game state that the other view draws.
                Redraw();
            };
            _view.MouseLeave += (s, e) => _scene.MouseLeave();
            Controls.Add(_view);
        }

        private static KButtons Kbd()
        {
            // Only Ctrl is reported here; which button is down reaches the scene through the bool
            // arguments instead.
            return (ModifierKeys & Keys.Control) != 0 ? KButtons.K_CTRL : 0;
        }

        private void Redraw()
        {
            foreach (GLControl view in m_views)
                view.Invalidate();
        }
    }
}
