/*
 * These tests check the geometry and cut order that toolpath generation produces for one entity at
 * a time. The Generate helper puts that entity in a fresh drawing, starts the host and inserts the
 * operation on it. It then sets the optimisation and dot modes and generates before handing the
 * operation back. Ring sizes are read with the Diameters helper from PluginTests.
 */
using System.Linq;
using CamBam.CAD;
using CamBam.CAM;
using CamBam.Geom;
using CamBam.Values;
using LaserDotter;
using Xunit;

namespace LaserDotterTests
{
    /// <summary>The rules that generating toolpaths rests on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Both modes are set before GenerateToolpaths, because the toolpaths are built from the
        /// values in force at that call.
        /// </summary>
        static MOPLaserDotter Generate(Entity entity, OptimisationModes mode, bool dotMode = false)
        {
            MOPLaserDotter op = Host.Insert(Host.Start(Host.Drawing(entity)), entity);
            op.OptimisationMode = new CBValue<OptimisationModes>(mode);
            op.DotMode = new CBValue<bool>(dotMode);
            op.GenerateToolpaths();
            return op;
        }

        [Fact]
        public void PolylineRingsStartFromItsMeanSizeAroundItsCentroid()
        {
            MOPLaserDotter op = Generate(Host.Box(1, 4, 2), OptimisationModes.Simple);

            // Only the first seven rings are checked, and they step down by 0.4 from 2.8.
            Assert.Equal(new[] { 2.8, 2.4, 2.0, 1.6, 1.2, 0.8, 0.4 }, PluginTests.Diameters(op).Take(7));
            Polyline first = op.Toolpaths2.Toolpaths[0].Toolpath;
            // The first ring starts its radius of 1.4 to the right of the centroid at (2, 1).
            Assert.Equal(2 + 1.4, first.Points[0].X, 6);
            Assert.Equal(1, first.Points[0].Y, 6);
        }

        [Fact]
        public void CircleRingsShrinkByTwiceTheStepOver()
        {
            MOPLaserDotter op = Generate(new Circle { ID = 1, Diameter = 2 }, OptimisationModes.Simple);

            // For a diameter of 2, the first ring is 0.2 smaller and each next ring 0.4 smaller,
            // stopping at 0.2 before reaching zero.
            Assert.Equal(new[] { 1.8, 1.4, 1.0, 0.6, 0.2 }, PluginTests.Diameters(op));
            // In Simple mode the cut order is the order of generation, from outermost to
            // innermost.
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, op.Toolpaths2.CutOrder);
        }

        [Fact]
        public void OptimisedOrderCutsInsideFirst()
        {
            MOPLaserDotter op = Generate(new Circle { ID = 1, Diameter = 2 }, OptimisationModes.Optimised);

            // Optimised reverses the order, so the smallest ring is cut first.
            Assert.Equal(new[] { 4, 3, 2, 1, 0 }, op.Toolpaths2.CutOrder);
        }

        [Fact]
        public void DotModeGivesEachPointOneShortStroke()
        {
            MOPLaserDotter op = Generate(Host.Points(1, -1, 0), OptimisationModes.Simple, true);

            Assert.Equal(2, op.Toolpaths2.Toolpaths.Count);
            Polyline stroke = op.Toolpaths2.Toolpaths[1].Toolpath;
            // The stroke starts on its point at Z 0 and moves 0.04 in both X and Y, using only two
            // points.
            Assert.Equal(new[] { 10.0, 0, 0 }, new[] { stroke.Points[0].X, stroke.Points[0].Y, stroke.Points[0].Z });
            Assert.Equal(10.04, stroke.Points[1].X, 6);
            Assert.Equal(0.04, stroke.Points[1].Y, 6);
            Assert.Equal(2, stroke.Points.Count);
        }
    }
}
