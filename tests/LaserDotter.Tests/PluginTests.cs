/*
 * These tests start the host UI on a drawing built by Host.Drawing and add the operation with
 * Host.Insert, as the host would. They then check the result through menus, the file tree,
 * settings, generated toolpaths, written G-code and saved XML. Host.Log runs an action and returns
 * the text logged during it, so message checks read that string. Diameters is shared with
 * RuleTests, which reads ring sizes the same way.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CamBam;
using CamBam.CAD;
using CamBam.CAM;
using CamBam.Geom;
using CamBam.UI;
using CamBam.Values;
using LaserDotter;
using Xunit;

namespace LaserDotterTests
{
    /// <summary>One test for each use of the plug-in, started as the host starts it.</summary>
    public class PluginTests
    {
        /// <summary>
        /// Measures each toolpath as the X width of its bounding box, which for a ring around a
        /// centre is its diameter. The width is rounded to six places so that a value like
        /// 0.79999999 compares equal to 0.8.
        /// </summary>
        internal static double[] Diameters(MOPLaserDotter op)
        {
            return op.Toolpaths2.Toolpaths.Select(t =>
            {
                // GetExtrema fills these through ref, so they only need to exist before the call.
                Point3F min = new Point3F(), max = new Point3F();
                t.Toolpath.GetExtrema(ref min, ref max);
                return System.Math.Round(max.X - min.X, 6);
            }).ToArray();
        }

        [Fact]
        public void LoadAddsMenusAndOneToolbarButton()
        {
            CamBamUI ui = Host.Start(Host.Drawing());
            Assert.Contains(typeof(MOPLaserDotter), CADFile.ExtraTypes);

            ToolStripItemCollection machining = ui.Menus.mnuMachining.DropDownItems;
            // The plug-in item must sit third, after the two built-in commands, and the last item
            // has empty text.
            Assert.Equal(new[] { "Generate Toolpaths", "Produce G-Code", "LaserDotter", "" },
                machining.Cast<ToolStripItem>().Select(i => i.Text));
            // Index 2 is the LaserDotter item from the list above, and it must carry an image.
            Assert.NotNull(machining[2].Image);
            ToolStripMenuItem machine = (ToolStripMenuItem)ui.ViewContextMenus.ViewContextMenu.Items["machineToolStripMenuItem"];
            Assert.Equal("LaserDotter", machine.DropDownItems[1].Text);
            Assert.Equal("LaserDotter-About", ui.Menus.mnuPlugins.DropDownItems.Cast<ToolStripItem>().Last().Text);

            CAMToolStrip toolbar = ThisApplication.TopWindow.Controls.OfType<ToolStripContainer>().Single()
                .TopToolStripPanel.Controls.OfType<CAMToolStrip>().Single();
            // The separator goes in before the load is raised a second time. Single then fails if
            // that second load adds another plug-in button.
            toolbar.Items.Insert(0, new ToolStripSeparator());
            Host.RaiseLoad();
            Assert.Equal("LaserDotter", toolbar.Items.OfType<ToolStripButton>().Single().ToolTipText);
        }

        [Fact]
        public void InsertBakesTransformsAndNamesTheOperationAfterItsNode()
        {
            PointList points = Host.Points(1, -1);
            // The translation is set on the transform rather than the coordinates, so insertion
            // has something to bake in.
            points.Transform.Translate(5, 0, 0);
            Circle circle = new Circle { ID = 2, Diameter = 2 };
            CADFile file = Host.Drawing(points, circle);
            CamBamUI ui = Host.Start(file);

            MOPLaserDotter op = Host.Insert(ui, points, circle);

            // Baking moved the translation of 5 into the point itself and reset the matrix
            // translation entry to 0.
            Assert.Equal(5, points.Points[0].X);
            Assert.Equal(0, points.Transform.M[12]);
            // The IDs follow the order the entities were passed in.
            Assert.Equal(new[] { 1, 2 }, op.PrimitiveIds);
            Assert.Same(file.ActivePart, op.Part);
            TreeNode node = ui.CADFileTree.Machining.Nodes[0].Nodes[0];
            Assert.Same(op, node.Tag);
            // The first operation of this type gets the suffix 1, and the tree node shows the same
            // text.
            Assert.Equal("LaserDotter1", op.Name);
            Assert.Equal("LaserDotter1", node.Text);
            Assert.True(file.Modified);
        }

        [Fact]
        public void IconsComeFromTheResources()
        {
            PointList points = Host.Points(1, -1);
            CamBamUI ui = Host.Start(Host.Drawing(points));
            IIcon icon = Host.Insert(ui, points);

            Assert.Equal(16, icon.ActiveIconImage.Width);
            Assert.Equal(16, icon.InactiveIconImage.Width);
            // The tree node uses the active key, and that key must also be registered in the
            // tree's image list.
            Assert.Equal(icon.ActiveIconKey, ui.CADFileTree.Machining.Nodes[0].Nodes[0].ImageKey);
            Assert.True(ui.CADFileTree.ImageList.Images.ContainsKey(icon.ActiveIconKey));
        }

        [Fact]
        public void SettingsDefaultInDrawingUnitsAndRefuseBadValues()
        {
            PointList points = Host.Points(1, -1);
            CADFile file = Host.Drawing(points);
            file.DrawingUnits = Units.Inches;
            MOPLaserDotter op = Host.Insert(Host.Start(file), points);
            // The Cached values below are read after one generate pass.
            op.GenerateToolpaths();

            Assert.False(op.DotMode.Cached);
            Assert.Equal(1.0, op.StepOver.Cached);
            // 0.0079 and -0.0039 equal 0.2 and -0.1 divided by 25.4, compared to the four places
            // given.
            Assert.Equal(0.0079, op.LaserWidth.Cached, 4);
            Assert.Equal(-0.0039, op.TargetDepth.Cached, 4);

            // Valid values are set first so the refused ones below can be shown to leave them
            // unchanged.
            op.LaserWidth = new CBValue<double>(0.5);
            op.StepOver = new CBValue<double>(2);
            op.TargetDepth = new CBValue<double>(-0.3);
            string log = Host.Log(() =>
            {
                op.LaserWidth = new CBValue<double>(0);
                op.StepOver = new CBValue<double>(-1);
                op.TargetDepth = new CBValue<double>(0);
            });
            Assert.Contains("Laser width must be > 0.", log);
            Assert.Contains("StepOver must be greater than 0.", log);
            Assert.Contains("Target Depth must be less than 0.", log);
            // Each refused value was logged and the earlier valid value kept.
            Assert.Equal(0.5, op.LaserWidth.Cached);
            Assert.Equal(2, op.StepOver.Cached);
            Assert.Equal(-0.3, op.TargetDepth.Cached);
        }

        [Fact]
        public void GenerateMakesRingsAroundPointsAndLogsTheEstimate()
        {
            PointList points = Host.Points(1, -1, 0, -0.1);
            MOPLaserDotter op = Host.Insert(Host.Start(Host.Drawing(points)), points);
            // Simple mode is set so the toolpaths come out in generation order.
            op.OptimisationMode = new CBValue<OptimisationModes>(OptimisationModes.Simple);

            string log = Host.Log(op.GenerateToolpaths);

            // Consecutive rings differ by 0.4.
            Assert.Equal(new[] { 0.8, 0.4 }, Diameters(op));
            // Every toolpath starts at the target depth of -0.1.
            Assert.All(op.Toolpaths2.Toolpaths, t => Assert.Equal(-0.1, t.Toolpath.Points[0].Z, 6));
            Assert.Contains("Rapids Distance = ", log);
            Assert.Contains("Estimated time (H:M:S)= 00:00:", log);
            Assert.Equal(MachineOpStatus.ToolpathsGenerated, op.MachineOpStatus);
        }

        [Fact]
        public void ProduceGCodeWritesTheCutsFromTheStockSurface()
        {
            Circle circle = new Circle { ID = 1, Center = new Point3F(3, 4, 0), Diameter = 1 };
            CamBamUI ui = Host.Start(Host.Drawing(circle));
            MOPLaserDotter op = Host.Insert(ui, circle);
            // The stock surface sets the height of the first rapid.
            op.StockSurface = new CBValue<double>(2);

            Host.Item(ui.Menus.mnuMachining, "Produce G-Code").PerformClick();

            // The G-code is written beside the drawing path with the .nc extension.
            string[] gcode = File.ReadAllLines(Path.ChangeExtension(Host.Path, ".nc"));
            // X3.2 is the centre's 3 plus a radius of 0.2, which is the ring of diameter 0.4, and
            // the plunge goes to Z-0.1.
            Assert.Equal(new[] { "G0 Z2", "G0 X3.2 Y4", "G1 X3.2 Y4 Z-0.1" }, gcode.Take(3));
            Assert.Equal(2 * 39, gcode.Length);
        }

        [Fact]
        public void SaveWritesOnlyChangedSettingsAndReopens()
        {
            PointList points = Host.Points(1, -1);
            // The Line is in the drawing but not selected, so the reopened file must keep it on
            // its own.
            CADFile file = Host.Drawing(points, new Line { ID = 2 });
            MOPLaserDotter op = Host.Insert(Host.Start(file), points);
            op.LaserWidth = new CBValue<double>(0.5);
            op.DotMode = new CBValue<bool>(true);

            file.Save(Host.Path);
            string xml = File.ReadAllText(Host.Path);
            // Only LaserWidth differs from its default, so StepOver and TargetDepth are left out
            // of the XML.
            Assert.Contains("<LaserWidth>", xml);
            Assert.DoesNotContain("<StepOver>", xml);
            Assert.DoesNotContain("<TargetDepth>", xml);

            CADFile reopened = new CADFile();
            reopened.Open(Host.Path);
            MOPLaserDotter read = (MOPLaserDotter)reopened.Parts.Single().MachineOps.Single();
            Assert.Equal("LaserDotter1", read.Name);
            Assert.Equal(0.5, read.LaserWidth.Cached);
            Assert.True(read.DotMode.Value);
            // An unwritten setting reads back as default rather than as a stored value.
            Assert.True(read.StepOver.IsDefault);
            Assert.Equal(new[] { 1 }, read.PrimitiveIds);
            // After opening, the operation must point back to the file it was read from.
            Assert.Same(reopened, read.CADFile);
            // The point's Z of -1 survives the round trip.
            Assert.Equal(-1, ((PointList)reopened.FindPrimitive(1)).Points[0].Z);
            Assert.IsType<Line>(reopened.FindPrimitive(2));
        }

        [Fact]
        public void CloneKeepsTheSettings()
        {
            PointList points = Host.Points(1, -1);
            MOPLaserDotter op = Host.Insert(Host.Start(Host.Drawing(points)), points);
            op.LaserWidth = new CBValue<double>(0.5);
            op.DotMode = new CBValue<bool>(true);

            // Both the changed settings and the primitive IDs must carry over to the copy.
            MOPLaserDotter copy = (MOPLaserDotter)op.Clone();

            Assert.Equal(0.5, copy.LaserWidth.Value);
            Assert.True(copy.DotMode.Value);
            Assert.Equal(op.PrimitiveIds, copy.PrimitiveIds);
        }

        [Fact]
        public void MessagesReachTheLogUnlessSilenced()
        {
            PointList points = Host.Points(1, -1);
            MOPLaserDotter op = Host.Insert(Host.Start(Host.Drawing(points)), points);

            Assert.Contains("Estimated time", Host.Log(op.GenerateToolpaths));
            // After SetLogger with a NullLogger, the same generate call adds nothing to the log.
            op.SetLogger(new NullLogger());
            Assert.DoesNotContain("Estimated time", Host.Log(op.GenerateToolpaths));
        }
    }
}
