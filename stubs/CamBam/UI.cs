// Stand-in for the CamBam host program (not the real program): its main window, with the menus,
// toolbar, drawing tree and drawing view that LaserDotter reads.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CamBam.CAD;
using CamBam.CAM;

namespace CamBam.UI
{
    public interface IIcon
    {
        Image ActiveIconImage { get; }
        string ActiveIconKey { get; }
        Image InactiveIconImage { get; }
        string InactiveIconKey { get; }
    }

    public class CAMToolStrip : ToolStrip
    {
    }

    public interface ICADView
    {
        CADFile CADFile { get; }
        object[] SelectedEntities { get; }
        CADFileTree DrawingTree { get; }
    }

    /// <summary>The drawing view: a list of the drawing's entities, several selectable.</summary>
    public class CADView : ListBox, ICADView
    {
        public CADFile CADFile { get; set; }
        public CADFileTree DrawingTree { get; set; }

        public object[] SelectedEntities
        {
            get { return SelectedItems.Cast<object>().ToArray(); }
        }
    }

    /// <summary>The drawing tree: Machining, a node per part, and under it a node per operation.</summary>
    public class CADFileTree : TreeView
    {
        public readonly TreeNode Machining = new TreeNode("Machining");

        public CADFileTree()
        {
            Nodes.Add(Machining);
            ImageList = new ImageList();
        }

        public MachineOp[] SelectedMOPs
        {
            get
            {
                MachineOp op = SelectedNode == null ? null : SelectedNode.Tag as MachineOp;
                return op == null ? new MachineOp[0] : new[] { op };
            }
        }

        public void AddMOP(MachineOp op, string text)
        {
            TreeNode partNode = Machining.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Tag == op.Part);
            if (partNode == null)
            {
                partNode = Machining.Nodes.Add(op.Part.Name);
                partNode.Tag = op.Part;
            }
            TreeNode node = partNode.Nodes.Add(text);
            node.Tag = op;
            IIcon icon = op as IIcon;
            if (icon != null)
            {
                if (!ImageList.Images.ContainsKey(icon.ActiveIconKey))
                    ImageList.Images.Add(icon.ActiveIconKey, icon.ActiveIconImage);
                node.ImageKey = node.SelectedImageKey = icon.ActiveIconKey;
            }
        }
    }

    public class MainMenus
    {
        public readonly ToolStripMenuItem mnuMachining = new ToolStripMenuItem("Machining");
        public readonly ToolStripMenuItem mnuPlugins = new ToolStripMenuItem("Plugins");
    }

    public class ViewMenus
    {
        public readonly ContextMenuStrip ViewContextMenu = new ContextMenuStrip();
    }

    public class CamBamUI
    {
        public static CamBamUI MainUI;
        public readonly MainMenus Menus = new MainMenus();
        public readonly ViewMenus ViewContextMenus = new ViewMenus();
        public readonly CADFileTree CADFileTree = new CADFileTree();
        public readonly ICADView ActiveView;
        readonly CADFile file;
        readonly string path;

        /// <summary>Builds the main window on the drawing; its view and tree show the drawing when the window loads.</summary>
        public CamBamUI(CADFile file, string path)
        {
            MainUI = this;
            this.file = file;
            this.path = path;
            CADView view = new CADView { CADFile = file, DrawingTree = CADFileTree, SelectionMode = SelectionMode.MultiExtended, Dock = DockStyle.Fill };
            view.ContextMenuStrip = ViewContextMenus.ViewContextMenu;
            ActiveView = view;

            ToolStripMenuItem machine = new ToolStripMenuItem("Machine") { Name = "machineToolStripMenuItem" };
            machine.DropDownItems.Add("Generate Toolpaths", null, GenerateToolpaths);
            machine.DropDownItems.Add("Produce G-Code", null, ProduceGCode);
            ViewContextMenus.ViewContextMenu.Items.Add(machine);
            Menus.mnuMachining.DropDownItems.Add("Generate Toolpaths", null, GenerateToolpaths);
            Menus.mnuMachining.DropDownItems.Add("Produce G-Code", null, ProduceGCode);
            Menus.mnuMachining.DropDownItems.Add(new ToolStripSeparator());
            ToolStripMenuItem fileMenu = new ToolStripMenuItem("File");
            fileMenu.DropDownItems.Add("Save", null, delegate
            {
                file.Save(path);
                ThisApplication.AddLogMessage("Saved " + path);
            });
            MenuStrip menus = new MenuStrip();
            menus.Items.AddRange(new ToolStripItem[] { fileMenu, Menus.mnuMachining, Menus.mnuPlugins });

            ToolStripContainer tools = new ToolStripContainer { Dock = DockStyle.Fill };
            tools.TopToolStripPanel.Controls.Add(new CAMToolStrip());
            SplitContainer split = new SplitContainer { Dock = DockStyle.Fill };
            split.Panel1.Controls.Add(CADFileTree);
            split.Panel2.Controls.Add(view);
            CADFileTree.Dock = DockStyle.Fill;
            tools.ContentPanel.Controls.Add(split);

            Form window = new Form { Text = path, Width = 800, Height = 500 };
            window.Controls.Add(tools);
            window.Controls.Add(menus);
            window.MainMenuStrip = menus;
            window.Load += delegate
            {
                view.Items.Clear();
                view.Items.AddRange(file.Entities.ToArray());
                CADFileTree.Machining.Nodes.Clear();
                foreach (MachineOp op in file.Parts.SelectMany(p => p.MachineOps))
                    CADFileTree.AddMOP(op, op.Name);
                CADFileTree.ExpandAll();
            };
            ThisApplication.TopWindow = window;
        }

        /// <summary>Adds the operation to its part and to the tree, named by its type and a number.</summary>
        public void InsertMOP(MachineOp op)
        {
            op.Part.MachineOps.Add(op);
            int number = file.Parts.Sum(p => p.MachineOps.Count(m => m.MOPTypeName == op.MOPTypeName));
            CADFileTree.AddMOP(op, op.MOPTypeName + number);
        }

        void GenerateToolpaths(object sender, EventArgs e)
        {
            foreach (MachineOp op in file.Parts.SelectMany(p => p.MachineOps))
                op.GenerateToolpaths();
        }

        /// <summary>Writes every operation's G-code beside the drawing, generating first where it has no toolpaths.</summary>
        void ProduceGCode(object sender, EventArgs e)
        {
            MachineOpToGCode gcode = new MachineOpToGCode();
            foreach (MachineOp op in file.Parts.SelectMany(p => p.MachineOps))
            {
                if (op.MachineOpStatus != MachineOpStatus.ToolpathsGenerated)
                    op.GenerateToolpaths();
                if (op.PreProcess(gcode))
                    op.PostProcess(gcode);
            }
            string nc = Path.ChangeExtension(path, ".nc");
            File.WriteAllText(nc, gcode.ToString());
            ThisApplication.AddLogMessage("G-code written to " + nc);
        }
    }
}
