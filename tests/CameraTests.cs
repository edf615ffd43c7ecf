/*
 * Tests the cameras through their public members only. The Camera3D test replays a plain drag and
 * a Ctrl drag in the same steps each time: shift in, rotate or scale, shift back. After each step
 * it checks that the camera is the expected distance from the origin and points at it, and that
 * Restore brings back the starting pose. The Camera4D test checks that the first four rows of Matr
 * stay orthonormal after a rotation, and that Shift moves row 4 along row 3.
 */
using System;
using OpenTK;
using Xunit;

namespace TKTest.Tests
{
    public class CameraTests
    {
        // Camera3D orbits the point Pos + dist * Dir
        private static void AssertOrbit(Camera3D _cam, float _dist)
        {
            Assert.Equal(_dist, _cam.Pos.Length, 3);
            Assert.Equal(1, _cam.Dir.Length, 4);
            // This holds only if the camera looks straight at the origin from its orbit distance.
            Assert.True((_cam.Pos + _cam.Dir * _dist).Length < 1e-3);
        }

        [Fact]
        public void Camera3D_DragSequencesOrbitZoomAndRestore()
        {
            Camera3D cam = new Camera3D(20);
            Vector3 pos = cam.Pos, dir = cam.Dir;
            AssertOrbit(cam, 20);

            // Left drag, as Scene3D.ProcessMouseMoveF does it
            cam.Shift(1);
            cam.Rotate(0.3, 1, 0);
            cam.Rotate(-0.2, 2, 0);
            cam.Shift(-1);
            AssertOrbit(cam, 20);
            Assert.True((cam.Pos - pos).Length > 1);

            // Ctrl + left drag: the factor is clamped to [-0.5, 1]
            cam.Shift(1);
            // Under that clamp, 5 acts as 1, so the distance goes from 20 to 40; -0.9 then acts as
            // -0.5, so 40 halves back to 20.
            cam.Scale(5);
            cam.Shift(-1);
            AssertOrbit(cam, 40);
            cam.Shift(1);
            cam.Scale(-0.9);
            cam.Shift(-1);
            AssertOrbit(cam, 20);

            cam.Restore();
            Assert.True((cam.Pos - pos).Length < 1e-4);
            Assert.True((cam.Dir - dir).Length < 1e-6);
        }

        [Fact]
        public void Camera4D_BasisStaysOrthonormalAndShiftFollowsView()
        {
            Camera4D cam = new Camera4D();
            AssertOrthonormal(cam.Matr);
            cam.Rotate(0.3, 0, 2);
            AssertOrthonormal(cam.Matr);

            double[] before = new double[4];
            for (int i = 0; i < 4; ++i)
                before[i] = cam.Matr[4, i];
            cam.Shift(1e-7);   // by view row * 1e-7 * FLen, FLen being 1e7 after Restore
            for (int i = 0; i < 4; ++i)
                Assert.Equal(before[i] + cam.Matr[3, i], cam.Matr[4, i], 6);
        }

        private static void AssertOrthonormal(double[,] _m)
        {
            for (int r = 0; r < 4; ++r)
                for (int q = 0; q < 4; ++q)
                {
                    double dot = 0;
                    for (int i = 0; i < 4; ++i)
                        dot += _m[r, i] * _m[q, i];
                    // Rows 0 to 3 are compared over four columns, so the position row 4 is not
                    // part of this check.
                    Assert.Equal(r == q ? 1 : 0, dot, 9);
                }
        }
    }
}
