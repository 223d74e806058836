// Stand-in for the CamBam host program (not the real program): machining operations, toolpaths and
// G-code, as LaserDotter uses them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using CamBam.CAD;
using CamBam.Geom;
using CamBam.Values;

namespace CamBam.CAM
{
    public enum MachineOpStatus { Ready, ToolpathsGenerated, Error }

    public enum OptimisationModes { Simple, Optimised, None }

    public enum SpindleDirections { CW, CCW }

    public enum CutOrderingOption { No_Sorting }

    public enum MillingDirectionOptions { Both_Directions }

    public enum InsideOutsideOptions { Cut_Inside_First }

    public class CAMPart
    {
        public string Name;
        public List<MachineOp> MachineOps = new List<MachineOp>();
    }

    public abstract class MachineOp
    {
        protected CADFile _CADFile;
        CBValue<double> cutFeedrate;
        CBValue<double> stockSurface;
        CBValue<double> toolDiameter;
        CBValue<OptimisationModes> optimisationMode;
        CBValue<SpindleDirections> spindleDirection;
        CBValue<Point3F> startPoint;

        public string Name;
        [XmlIgnore] public CAMPart Part;
        [XmlIgnore] public MachineOpStatus MachineOpStatus;

        protected MachineOp()
        {
        }

        protected MachineOp(MachineOp src)
        {
            Name = src.Name;
            Part = src.Part;
            _CADFile = src._CADFile;
            cutFeedrate = src.cutFeedrate;
            stockSurface = src.stockSurface;
            toolDiameter = src.toolDiameter;
            optimisationMode = src.optimisationMode;
            spindleDirection = src.spindleDirection;
            startPoint = src.startPoint;
        }

        [XmlIgnore]
        public CADFile CADFile
        {
            get { return _CADFile; }
            set { _CADFile = value; }
        }

        public abstract string MOPTypeName { get; }

        public abstract MachineOp Clone();

        // A default setting gets the host's default as its cached value.
        static CBValue<T> Fill<T>(CBValue<T> value, T fallback)
        {
            if (value.IsDefault)
                value.SetCache(fallback);
            return value;
        }

        public CBValue<double> CutFeedrate
        {
            get { return cutFeedrate; }
            set { cutFeedrate = Fill(value, 300.0); }
        }

        public CBValue<double> StockSurface
        {
            get { return stockSurface; }
            set { stockSurface = Fill(value, 0.0); }
        }

        public CBValue<double> ToolDiameter
        {
            get { return toolDiameter; }
            set { toolDiameter = Fill(value, 0.0); }
        }

        public CBValue<OptimisationModes> OptimisationMode
        {
            get { return optimisationMode; }
            set { optimisationMode = Fill(value, OptimisationModes.Optimised); }
        }

        public CBValue<SpindleDirections> SpindleDirection
        {
            get { return spindleDirection; }
            set { spindleDirection = Fill(value, SpindleDirections.CW); }
        }

        public CBValue<Point3F> StartPoint
        {
            get { return startPoint; }
            set { startPoint = Fill(value, Point3F.Undefined); }
        }

        // Only settings that are not default are written to the drawing.
        public bool ShouldSerializeCutFeedrate() { return !cutFeedrate.IsDefault; }
        public bool ShouldSerializeStockSurface() { return !stockSurface.IsDefault; }
        public bool ShouldSerializeToolDiameter() { return !toolDiameter.IsDefault; }
        public bool ShouldSerializeOptimisationMode() { return !optimisationMode.IsDefault; }
        public bool ShouldSerializeSpindleDirection() { return !spindleDirection.IsDefault; }
        public bool ShouldSerializeStartPoint() { return !startPoint.IsDefault; }

        public virtual bool EvaluateAutoCBValue(ICBValue toset, string name)
        {
            return false;
        }

        /// <summary>
        /// Resolves every setting, assigning each one still default back through its own
        /// property so the operation fills its default, then runs the worker.
        /// </summary>
        public void GenerateToolpaths()
        {
            foreach (PropertyInfo p in GetType().GetProperties())
            {
                if (!typeof(ICBValue).IsAssignableFrom(p.PropertyType))
                    continue;
                ICBValue value = (ICBValue)p.GetValue(this, null);
                EvaluateAutoCBValue(value, p.Name);
                if (value.IsDefault)
                    p.SetValue(this, value, null);
            }
            MachineOpStatus = MachineOpStatus.Ready;
            _GenerateToolpathsWorker();
        }

        protected abstract void _GenerateToolpathsWorker();

        public virtual bool PreProcess(MachineOpToGCode gcg)
        {
            return true;
        }

        public virtual void PostProcess(MachineOpToGCode gcg)
        {
        }
    }

    public abstract class MOPFromGeometry : MachineOp
    {
        public int[] PrimitiveIds = new int[0];
        [XmlIgnore] public ToolpathSequence Toolpaths2;

        protected MOPFromGeometry()
        {
        }

        protected MOPFromGeometry(MOPFromGeometry src) : base(src)
        {
            PrimitiveIds = (int[])src.PrimitiveIds.Clone();
        }

        protected MOPFromGeometry(CADFile file, object[] objects)
        {
            _CADFile = file;
            PrimitiveIds = objects.Cast<Entity>().Select(e => e.ID).ToArray();
        }

        protected void ClearToolpaths()
        {
            Toolpaths2 = null;
        }

        protected void SetToolpathSequence(ToolpathSequence seq)
        {
            Toolpaths2 = seq;
        }

        protected double GetDistanceThreshold()
        {
            return ToolDiameter.Cached;
        }

        protected void _GenerateToolpathsFinal()
        {
            ThisApplication.AddLogMessage("{0}: {1} toolpaths", Name, Toolpaths2 == null ? 0 : Toolpaths2.Toolpaths.Count);
        }
    }

    public class ToolpathItem
    {
        public Polyline Toolpath;
        public double ZOffset;
    }

    public class ToolpathSequence
    {
        public List<ToolpathItem> Toolpaths = new List<ToolpathItem>();
        public List<int> CutOrder = new List<int>();
        public bool UseSplitPoint3D;
        public double ToolDiameter;
        double rapidDistance;
        double linkDistance;

        public ToolpathSequence(MachineOp op)
        {
        }

        public void Add(int entityId, int subPolyId, EntityIdentifier primitive, int polyId, Polyline toolpath, int direction, Point3F splitPoint, double zOffset)
        {
            Toolpaths.Add(new ToolpathItem { Toolpath = toolpath, ZOffset = zOffset });
        }

        public void BuildSimpleCutOrder()
        {
            CutOrder = Enumerable.Range(0, Toolpaths.Count).ToList();
        }

        public void BuildCutOrder(CutOrderingOption ordering, MillingDirectionOptions direction, double threshold, CBValue<Point3F> startPoint)
        {
            BuildSimpleCutOrder();
        }

        /// <summary>
        /// Each toolpath comes after those that lie inside it (their extents do); otherwise the
        /// order of adding stays.
        /// </summary>
        public void BuildCutOrderEx_Inside(CutOrderingOption ordering, MillingDirectionOptions direction, SpindleDirections spindle, double threshold, CBValue<Point3F> startPoint, InsideOutsideOptions inside)
        {
            int n = Toolpaths.Count;
            Point3F[] min = new Point3F[n], max = new Point3F[n];
            for (int i = 0; i < n; i++)
                Toolpaths[i].Toolpath.GetExtrema(ref min[i], ref max[i]);
            bool[] seen = new bool[n];
            CutOrder = new List<int>();
            void Visit(int i)
            {
                if (seen[i])
                    return;
                seen[i] = true;
                for (int j = 0; j < n; j++)
                {
                    if (j != i && min[j].X >= min[i].X && min[j].Y >= min[i].Y && max[j].X <= max[i].X && max[j].Y <= max[i].Y)
                        Visit(j);
                }
                CutOrder.Add(i);
            }
            for (int i = 0; i < n; i++)
                Visit(i);
        }

        /// <summary>Moves from each toolpath's end to the next one's start, in cut order, longer than threshold are rapids.</summary>
        public void DetectRapids(MachineOp op, double threshold)
        {
            rapidDistance = linkDistance = 0;
            for (int k = 1; k < CutOrder.Count; k++)
            {
                List<Point3F> from = Toolpaths[CutOrder[k - 1]].Toolpath.Points;
                double d = from[from.Count - 1].DistanceTo(Toolpaths[CutOrder[k]].Toolpath.Points[0]);
                if (d > threshold)
                    rapidDistance += d;
                else
                    linkDistance += d;
            }
        }

        public double GetRapidDistance()
        {
            return rapidDistance;
        }

        public double GetToolpathDistance()
        {
            return Toolpaths.Sum(t => t.Toolpath.Length) + linkDistance;
        }
    }

    public class MachineOpToGCode
    {
        readonly StringBuilder text = new StringBuilder();
        public double DefaultStockHeight;

        /// <summary>Rapid up to the stock height, rapid over the first point, then cut to each point.</summary>
        public void AppendPolyLine(Polyline poly, double unused)
        {
            Point3F first = poly.Points[0];
            Append("G0 Z{0:0.####}", DefaultStockHeight);
            Append("G0 X{0:0.####} Y{1:0.####}", first.X, first.Y);
            foreach (Point3F p in poly.Points)
                Append("G1 X{0:0.####} Y{1:0.####} Z{2:0.####}", p.X, p.Y, p.Z);
        }

        void Append(string format, params object[] args)
        {
            text.AppendLine(string.Format(CultureInfo.InvariantCulture, format, args));
        }

        public override string ToString()
        {
            return text.ToString();
        }
    }
}
