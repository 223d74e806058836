/*
 * Helpers for the plug-in's tests that drive the host window the way a user would. Start builds
 * the host window on a drawing, starts the plug-in on it, and raises the window's Load event so
 * the view and tree are filled. Insert then selects entities in the view and clicks Machining >
 * LaserDotter. That menu item is not added by the host's own constructor, so Insert relies on
 * Start having run InitPlugin. Points, Box and Drawing build test geometry, and Log captures what
 * the host writes to its log during an action.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CamBam;
using CamBam.CAD;
using CamBam.Geom;
using CamBam.UI;
using LaserDotter;
using Xunit;

// The plug-in and the host keep static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LaserDotterTests
{
    /// <summary>Starts the plug-in on a drawing as the host does, and drives the window as a user does.</summary>
    static class Host
    {
        /// <summary>
        /// A fixed file in the temporary folder. The host titles its window with it, Save writes
        /// there, and Produce G-Code writes beside it with the extension changed to .nc.
        /// </summary>
        public static string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "laserdotter-test.cb");

        public static CamBamUI Start(CADFile file)
        {
            CamBamUI ui = new CamBamUI(file, Path);
            LaserDotter.LaserDotter.InitPlugin(ui);
            RaiseLoad();
            return ui;
        }

        public static void RaiseLoad()
        {
            // Calling Form's protected OnLoad through reflection raises Load without showing the
            // window, so the handler that fills the view and tree still runs.
            typeof(Form).GetMethod("OnLoad", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(ThisApplication.TopWindow, new object[] { EventArgs.Empty });
        }

        public static ToolStripItem Item(ToolStripDropDownItem menu, string text)
        {
            // Single throws when no item has this text, or when more than one does.
            return menu.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == text);
        }

        /// <summary>Selects the entities in the view and clicks Machining > LaserDotter.</summary>
        public static MOPLaserDotter Insert(CamBamUI ui, params Entity[] selected)
        {
            // Selecting through the ListBox makes SelectedEntities read back exactly these
            // entities. IndexOf gives -1 for an entity that is not in the view, and SetSelected
            // then throws.
            ListBox view = (ListBox)ui.ActiveView;
            view.ClearSelected();
            foreach (Entity e in selected)
                view.SetSelected(view.Items.IndexOf(e), true);
            Item(ui.Menus.mnuMachining, "LaserDotter").PerformClick();
            // This assumes the click added the new operation at the end of the active part, which
            // is the drawing's first part.
            return (MOPLaserDotter)ui.ActiveView.CADFile.ActivePart.MachineOps.Last();
        }

        public static PointList Points(int id, params double[] z)
        {
            PointList points = new PointList { ID = id };
            // The points lie 10 apart along X, one for each Z given: Points(1, 0, -2) gives
            // (0,0,0) and (10,0,-2).
            for (int i = 0; i < z.Length; i++)
                points.Points.Add(new Point3F(10 * i, 0, z[i]));
            return points;
        }

        public static Polyline Box(int id, double width, double height)
        {
            // A closed rectangle from the origin that runs counter-clockwise for positive sizes,
            // with its first point repeated at the end as a closed Polyline has it.
            Polyline box = new Polyline { ID = id };
            box.Add(0, 0, 0);
            box.Add(width, 0, 0);
            box.Add(width, height, 0);
            box.Add(0, height, 0);
            box.Add(0, 0, 0);
            return box;
        }

        public static CADFile Drawing(params Entity[] entities)
        {
            CADFile file = new CADFile();
            file.Entities.AddRange(entities);
            return file;
        }

        /// <summary>Runs the action with the host's log captured, and returns the log.</summary>
        public static string Log(Action action)
        {
            TextWriter stdout = Console.Out;
            StringWriter log = new StringWriter();
            // The host's log writes each message as a line on standard output, so swapping
            // Console.Out catches it.
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                // Restoring in finally keeps a throwing action from leaving the console redirected
                // for later tests.
                Console.SetOut(stdout);
            }
            return log.ToString();
        }
    }
}
