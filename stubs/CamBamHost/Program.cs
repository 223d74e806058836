// The example host: does the CamBam host program's part (not the real program). It makes the main
// window on a drawing, starts the plug-in and runs the window.
using System;
using System.Windows.Forms;
using CamBam;
using CamBam.CAD;
using CamBam.UI;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        string path = args.Length > 0 ? args[0] : "Untitled.cb";
        CADFile file = new CADFile();
        CamBamUI ui = new CamBamUI(file, path);
        LaserDotter.LaserDotter.InitPlugin(ui);
        // The drawing is read once the plug-in has registered its operation type, as its saved
        // operations can only be read back through that type.
        if (args.Length > 0)
            file.Open(path);
        Application.Run(ThisApplication.TopWindow);
    }
}
