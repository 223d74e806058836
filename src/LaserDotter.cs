using System;

using System.Collections.Generic;

using System.Linq;



using System.Windows.Forms;



using CamBam;

using CamBam.CAD;

using CamBam.CAM;

using CamBam.Geom;

using CamBam.UI;



namespace LaserDotter
{
    /** plugin class used to create toolbar and insert the Machine Operation

     */
    public static class LaserDotter

    {
        /** plugin interface object */
        static CamBamUI ui;

        static private Logger log = new CamBamLogger();

        /** initialise plugin and attach menu item */

        static void AttachToUI()
        {
            ToolStripMenuItem newMenu = new ToolStripMenuItem();
            newMenu.Text = "LaserDotter";
            newMenu.Image = Properties.Resources.LaserDotter1;

            newMenu.Click +=
                new EventHandler(InsertMOP);

            /* insert the Machining menu*/
            for (int ii = 0; ii < ui.Menus.mnuMachining.DropDownItems.Count; ii++)

            {
                ToolStripItem item = ui.Menus.mnuMachining.DropDownItems[ii];
   
                // The entry goes in before the first separator, so it joins the first group of the
                // Machining menu. With no separator it lands before the last item, and an empty
                // menu gets no entry.
                if (item is ToolStripSeparator || 
                    ii == ui.Menus.mnuMachining.DropDownItems.Count-1)

                {
                    ui.Menus.mnuMachining.DropDownItems.Insert(
                        ii,
                        newMenu);
                    break;
                }
            }
            // This needs its own item. A ToolStripItem has one owner, so adding newMenu here would
            // take it out of the Machining menu.
            ToolStripMenuItem  newMenu2 = new ToolStripMenuItem();
            newMenu2.Text = "LaserDotter";
            newMenu2.Image = Properties.Resources.LaserDotter1;

            newMenu2.Click +=
                new EventHandler(InsertMOP);

            /* insert in the cadfile tree menu */
            foreach (ToolStripItem item in ui.ViewContextMenus.ViewContextMenu.Items)
            {
                // Only the first item with this name is used. The outer break ends the search
                // there, whether or not an entry was inserted.
                if (item is ToolStripMenuItem
                    && item.Name == "machineToolStripMenuItem")
                {
                    ToolStripMenuItem menu = (ToolStripMenuItem)item;
                    for (int ii = 0; ii < menu.DropDownItems.Count; ii++)
                    {
                        // Same placement rule as the Machining menu: before the first separator,
                        // or before the last item.
                        if (menu.DropDownItems[ii]
                            is ToolStripSeparator 
                            || ii == menu.DropDownItems.Count-1)
                        {
                            menu.DropDownItems.Insert(
                                ii,
                                newMenu2);
                            break;
                        }
                    }

                    break;
                }
            }

            /* set up the plugin about info */

            ThisApplication.TopWindow.Load +=
                new EventHandler(TopWindow_Load);


            ToolStripMenuItem newMenu3 = new ToolStripMenuItem();
            newMenu3.Text = "LaserDotter-About";

            newMenu3.Click +=
                LaserDotterAbout_Click;


            // The About entry is appended to the end of the Plugins menu rather than placed before
            // a separator.
            ui.Menus.mnuPlugins.DropDownItems.Add(newMenu3);
        }

        public static void LaserDotterAbout_Click(Object sender,
            EventArgs e)
        {

            MessageBox.Show("A CamBam plugin for engraving  circles on semitone images.\nCopyright 2020, Jane Example (www.plugin-author.example).\nReleased under GNU LPGL (www.gnu.org/licenses).\nVersion:"+
                Params.Version, "About LaserDotter Plugin");


        }



        /** Add the plugin to the UI main tool bar. */
        static void TopWindow_Load(object sender, EventArgs e)
        {
            // Runs on the main window's Load event. Only ToolStripContainers that are direct
            // children of the window are searched, and only strips in their top panel.
            Form tw = ThisApplication.TopWindow;

            foreach (Control ctrl in tw.Controls)
            {
                if (ctrl is ToolStripContainer)
                {
                    ToolStripContainer tsc = (ToolStripContainer)ctrl;

                    foreach (Control ctrl2 in tsc.TopToolStripPanel.Controls)

                    {
                        if (ctrl2 is CAMToolStrip)
                        {
                            // add a toolbar button

                            CAMToolStrip tsmain = ctrl2 as CAMToolStrip;

                            // check it hasn't been added already

                            
                            foreach (ToolStripButton tsb in tsmain.Items.OfType<ToolStripButton>())
                            {

                                // The tooltip marks our button, so a second Load adds no
                                // duplicate. The return also ends the scan of any later toolbars.
                                if (tsb.ToolTipText.Equals(Params.ToolTipText))
                                {
                                    // its already been added

                                    return;
                                }

                            }

                            //add a new button
                            
                            ToolStripItem tsi = tsmain.Items.Add("");

                            tsi.Image = Properties.Resources.LaserDotter1;

                            tsi.Click += InsertMOP;

                            // The duplicate check above looks for this text, so both must keep
                            // using Params.ToolTipText.
                            tsi.ToolTipText = Params.ToolTipText;
                        }
                    }
                }
            }
        }

        /** this function will be called by CAMBam on startup */

        public static void InitPlugin(CamBamUI cbui)
        {

            // Register the operation type with the drawing file's extra types. Create the list
            // first if it doesn't exist yet.
            if (CADFile.ExtraTypes == null)
                CADFile.ExtraTypes = new List<Type>();
            CADFile.ExtraTypes.Add(typeof(MOPLaserDotter));

            // Building an XmlSerializer for the type and writing a default instance makes any XML
            // serialization error throw here, at startup. The stream itself is discarded.
            System.Xml.Serialization.XmlSerializer serializer
                = new System.Xml.Serialization.XmlSerializer(
                typeof(MOPLaserDotter));

            System.IO.MemoryStream m = new System.IO.MemoryStream();
            serializer.Serialize(m, new MOPLaserDotter());
            // ui must be set before AttachToUI, which reads its menus.
            ui = cbui;
            AttachToUI();
        }

        /** an about msg to display version number */

        static void About(object sender, EventArgs e)
        {
             ThisApplication.MsgBox(Params.about + " " + Params.Version);
        }

        /** Code to add a Machine Operation.
         *
         * The code checks that the selected entities are the correct types.
         * It then expands the Machining entities view, the individual part
         * view and names the new Machine Operation after its tree node
         * 
         * A new Machine Operation is instantiated whose constructor gets
         * the cad entities corresponding to the selection.
         * 
         * A final check on the selections are done whereby PointLists
         * and Polylines are checked to see if they have been translated. If
         * So an Apply is issued.
         */

        static void InsertMOP(object sender, EventArgs e)

        {
            // reset our flag

            Params.validSelection = true;

            // validSelection is shared static state. It is reset above, and the check after the
            // operation is built reads it again.
            ICADView icv = CamBamUI.MainUI.ActiveView;

            CADFile cf = icv.CADFile;

            object[] entsel = icv.SelectedEntities;


            /* check selection */


            if (entsel.Count() < 1)

            {
                // With nothing selected, show a message and add no operation.
                MessageBox.Show(
                    CamBam.Util.TextTranslation.Translate("You must select 1 or more CAD entities."));

                return;
            }

            /* apply any transformations */

            // Each transform is baked into the geometry and reset to identity, so toolpaths see
            // final coordinates. The first unsupported entity aborts the insert, but entities
            // before it stay transformed.
            foreach (var item in entsel)

            {
                if (item is PointList)

                {
                    PointList pl = (PointList)item;

                    pl.ApplyTransformation();

                    pl.Transform = Matrix4x4F.Identity;
                }

                else if (item is Polyline)

                {
                    Polyline pl = (Polyline)item;

                    pl.ApplyTransformation();

                    pl.Transform = Matrix4x4F.Identity;
                }
                else if (item is Circle)

                {
                    Circle c = (Circle)item;

                    c.ApplyTransformation();

                    c.Transform = Matrix4x4F.Identity;
                }

                else

                {
                    MessageBox.Show(
                        CamBam.Util.TextTranslation.Translate("You can only select: PointLists, Polylines, PolyRectangles and Circles"));

                    // Clear the shared flag before leaving, so it records the rejected selection.
                    Params.validSelection = false;

                    return;
                }
            }

            /* so its a valid selection */

            cf.CacheConflictAction = CamBam.Values.CacheConflictAction.
                Use_Value_1;

            /* Get the new machine operation - pass the primitives selected */


            MOPLaserDotter mopldotter = new MOPLaserDotter(cf, entsel);

            // Leave without inserting if building the operation cleared the shared flag.
            if (!Params.validSelection)

                return;
/* expand the machine operations in tree */


            CAMPart p = icv.CADFile.EnsureActivePart(true);

            
            mopldotter.Part = p;

      
            /* Insert it */

            ui.InsertMOP(mopldotter);

            cf.Modified = true;


            CamBamUI.MainUI.CADFileTree.Machining.Expand();

            foreach (TreeNode node in icv.DrawingTree.Machining.Nodes)

            {
                // Find the active part's node, then the node holding this operation. Its display
                // text becomes the operation name, so the tree and the name agree.
                if (node.Tag == icv.CADFile.ActivePart)

                {
                    node.Expand();

                    foreach (TreeNode node2 in node.Nodes)

                    {
                        if (node2.Tag == mopldotter)

                        {
                            /* take the name from the tree node */
                            mopldotter.Name =
                                node2.Text;
                            node2.EnsureVisible();
                            break;

                        }

                    }
                    break;
                }

            }


            // Diagnostic only: logs the names of the operations selected in the tree.
            foreach (MachineOp mop in
            CamBamUI.MainUI.CADFileTree.SelectedMOPs)
            {
                ThisApplication.AddLogMessage(
                    "SelectedMOPs: {0}",
                    mop.Name);
            }

        }


    }
}
