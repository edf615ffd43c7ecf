/*
 * Tests CGame's picking and vertex buffer without a window, then runs one click end to end through
 * a drawn Scene3D. Board builds the main-view buffer for a camera at distance 20. In that buffer,
 * nq counts solid triangles, each cube giving 12. nt counts frame edges, each empty cell giving
 * 12.
 */
using System;
using System.Drawing;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace TKTest.Tests
{
    public class GameTests
    {
        private static readonly Vector3 s_dir = new Camera3D(20).Dir;

        private static MyVertex[] Board(CGame _game, out int _nq, out int _nt)
        {
            return _game.GetBuffer(new Camera3D(20).Pos, s_dir, 0, out _nq, out _nt);
        }

        [Fact]
        public void ClickFillsTheCellUnderTheRayOnce()
        {
            CGame game = new CGame();
            Camera3D cam = new Camera3D(20);
            int nq, nt;
            Board(game, out nq, out nt);
            Assert.Equal(0, nq);
            // All 27 cells are empty, so there are only frames and no solid triangles.
            Assert.Equal(27 * 12, nt);

            // The ray along the view direction enters its nearest cube first, and that cube
            // becomes one filled cell.
            game.ProcessClick(cam.Pos, cam.Dir);
            Board(game, out nq, out nt);
            Assert.Equal(12, nq);
            Assert.Equal(26 * 12, nt);

            // The nearest cube hit is still the filled one, so nothing changes even though empty
            // cells lie behind it.
            game.ProcessClick(cam.Pos, cam.Dir);   // the cell is taken
            game.ProcessClick(cam.Pos, -cam.Dir);  // the ray meets no cube
            Board(game, out nq, out nt);
            Assert.Equal(12, nq);
            Assert.Equal(26 * 12, nt);
        }

        [Fact]
        public void ClickOnIndicatorSwapsTheFigure()
        {
            CGame game = new CGame();
            Scene3D indicator = new Scene3D(game, 1);
            int nq, nt;
            // The first vertex carries the current figure's colour: red for figure 1, blue after
            // the swap.
            MyVertex before = game.GetBuffer(Vector3.Zero, s_dir, 1, out nq, out nt)[0];
            Assert.Equal(12, nq);

            indicator.MouseDown(true, 80, 80, 0);
            indicator.MouseUp(true, 80, 80, 0);
            MyVertex after = game.GetBuffer(Vector3.Zero, s_dir, 1, out nq, out nt)[0];
            Assert.True(before.R > before.B);
            Assert.True(after.B > after.R);
        }

        [Fact]
        public void ClickOnMainViewPicksThroughTheDrawnViewAndTheCubeIsLit()
        {
            // The window provides the current GL context that InitView, Render and ReadPixels
            // need.
            using (GameWindow win = new GameWindow(200, 200))
            {
                CGame game = new CGame(), expected = new CGame();
                Camera3D cam = new Camera3D(20);
                // This centre is cell index 2: x 3 gives k%3=2, while y -3 and z -3 give 0 for
                // both k/3%3 and k/9.
                Vector3 cell = new Vector3(3, -3, -3);
                expected.ProcessClick(cam.Pos, cell - cam.Pos);
                Scene3D scene = new Scene3D(game, 0);
                scene.InitView(200, 200);
                scene.Render();
                // Projects the cell's centre to a pixel and clicks there
                Matrix4 proj;
                GL.GetFloat(GetPName.ProjectionMatrix, out proj);
                Vector4 c = Vector4.Transform(new Vector4(cell, 1), cam.GetMatrix() * proj);
                // Dividing by W gives device coordinates in -1..1; times 100 maps them onto the
                // 200 pixel view, and y is flipped because window rows grow downward.
                int x = (int)Math.Round((c.X / c.W + 1) * 100), y = (int)Math.Round((1 - c.Y / c.W) * 100);
                scene.MouseDown(true, x, y, 0);
                scene.MouseUp(true, x, y, 0);
                int nq, nt;
                // The whole buffers match, so the click through pixels filled the same cell as the
                // direct ray.
                Assert.Equal(Board(expected, out nq, out nt), Board(game, out nq, out nt));
                Assert.Equal(12, nq);

                GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                scene.Render();
                byte[] px = new byte[200 * 200 * 4];
                GL.ReadPixels(0, 0, 200, 200, PixelFormat.Rgba, PixelType.UnsignedByte, px);
                int red = 0;
                // Only pixels with zero green are counted, so gray frames drop out and red comes
                // from the red cube.
                for (int i = 0; i < px.Length; i += 4)
                    if (px[i + 1] == 0)
                        red = Math.Max(red, px[i]);
                // Ambient light alone (0.3 + 0.2) gives the red cube at alpha 160 at most 80.
                Assert.True(red > 100, "red " + red);
            }
        }

        [Fact]
        public void SolidCubesFaceOutwardFarToNear()
        {
            CGame game = new CGame();
            // Fills the first cell of each row along x, seen from -x
            for (int y = -1; y <= 1; ++y)
                for (int z = -1; z <= 1; ++z)
                    game.ProcessClick(new Vector3(-20, 3 * y, 3 * z), Vector3.UnitX);
            int nq, nt;
            MyVertex[] buf = Board(game, out nq, out nt);
            // 9 cubes of 12 triangles each, plus 18 empty cells of 12 edges each; every triangle
            // takes 3 vertices and every edge 2.
            Assert.Equal(9 * 12, nq);
            Assert.Equal(18 * 12, nt);
            Assert.Equal(3 * nq + 2 * nt, buf.Length);

            double lastDepth = double.MaxValue;
            // Each cube takes 36 vertices: 6 faces of 2 triangles.
            for (int c = 0; c < nq * 3; c += 36)
            {
                Vector3 centre = Vector3.Zero;
                for (int i = c; i < c + 36; ++i)
                    centre += buf[i].Position / 36;
                // The first cell along x from -x has its centre at x = -3.
                Assert.Equal(-3, centre.X, 4);
                for (int i = c; i < c + 36; i += 3)
                {
                    Vector3 mid = (buf[i].Position + buf[i + 1].Position + buf[i + 2].Position) / 3;
                    Vector3 cross = Vector3.Cross(buf[i + 1].Position - buf[i].Position, buf[i + 2].Position - buf[i].Position);
                    Assert.True(Vector3.Dot(buf[i].Normal, mid - centre) > 0);
                    Assert.True(Vector3.Dot(cross, buf[i].Normal) > 0);   // counter-clockwise seen from outside
                }
                // GetBuffer orders cubes by descending dot product with the view direction, so
                // this depth must never grow from one cube to the next.
                double depth = Vector3.Dot(centre, s_dir);
                Assert.True(depth <= lastDepth);
                lastDepth = depth;
            }
        }
    }
}
