// Stand-in for the CamBam host program (not the real program): the drawing and its entities, as
// LaserDotter uses them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CamBam.CAM;
using CamBam.Geom;
using CamBam.Values;

namespace CamBam.CAD
{
    public enum Units { Millimeters, Inches, Centimeters, Meters, Thousandths }

    [XmlInclude(typeof(PointList)), XmlInclude(typeof(Polyline)), XmlInclude(typeof(Circle)), XmlInclude(typeof(Line))]
    public abstract class Entity
    {
        [XmlAttribute] public int ID;
        public Matrix4x4F Transform = Matrix4x4F.Identity;

        /// <summary>Bakes Transform into the geometry. Transform itself stays as it is.</summary>
        public void ApplyTransformation()
        {
            ApplyTransformation(Transform);
        }

        public abstract void ApplyTransformation(Matrix4x4F m);

        protected static void TransformAll(List<Point3F> points, Matrix4x4F m)
        {
            for (int i = 0; i < points.Count; i++)
                points[i] = m.Transform(points[i]);
        }

        public Entity Clone()
        {
            XmlSerializer xs = new XmlSerializer(typeof(Entity));
            StringWriter w = new StringWriter();
            xs.Serialize(w, this);
            return (Entity)xs.Deserialize(new StringReader(w.ToString()));
        }

        public override string ToString()
        {
            return GetType().Name + " " + ID;
        }
    }

    public class PointList : Entity
    {
        public List<Point3F> Points = new List<Point3F>();

        public override void ApplyTransformation(Matrix4x4F m)
        {
            TransformAll(Points, m);
        }
    }

    /// <summary>Straight segments through Points; a closed one repeats its first point at the end.</summary>
    public class Polyline : Entity
    {
        public List<Point3F> Points = new List<Point3F>();

        public void Add(double x, double y, double z)
        {
            Points.Add(new Point3F(x, y, z));
        }

        public override void ApplyTransformation(Matrix4x4F m)
        {
            TransformAll(Points, m);
        }

        // Twice the signed area, closing segment included: positive when counter-clockwise.
        double Cross(out double cx, out double cy)
        {
            double a = cx = cy = 0;
            for (int i = 0; i < Points.Count; i++)
            {
                Point3F p = Points[i], q = Points[(i + 1) % Points.Count];
                double c = p.X * q.Y - q.X * p.Y;
                a += c;
                cx += (p.X + q.X) * c;
                cy += (p.Y + q.Y) * c;
            }
            return a;
        }

        /// <summary>1 counter-clockwise, -1 clockwise, 0 without area.</summary>
        public int Direction
        {
            get { double cx, cy; return Math.Sign(Cross(out cx, out cy)); }
        }

        /// <summary>The centroid of the enclosed area; the mean of the points when there is none.</summary>
        public Point3F GetCentroid()
        {
            double cx, cy, a = Cross(out cx, out cy);
            Point3F mean = new Point3F(Points.Average(p => p.X), Points.Average(p => p.Y), Points.Average(p => p.Z));
            return a == 0 ? mean : new Point3F(cx / (3 * a), cy / (3 * a), mean.Z);
        }

        public void GetExtrema(ref Point3F min, ref Point3F max)
        {
            min = new Point3F(Points.Min(p => p.X), Points.Min(p => p.Y), Points.Min(p => p.Z));
            max = new Point3F(Points.Max(p => p.X), Points.Max(p => p.Y), Points.Max(p => p.Z));
        }

        public double Length
        {
            get { return Points.Skip(1).Select((p, i) => p.DistanceTo(Points[i])).Sum(); }
        }
    }

    public class Circle : Entity
    {
        const int Segments = 36;
        public Point3F Center;
        public double Diameter;

        /// <summary>Moves the centre; the diameter stays.</summary>
        public override void ApplyTransformation(Matrix4x4F m)
        {
            Center = m.Transform(Center);
        }

        public Polyline ToPolyline()
        {
            Polyline p = new Polyline();
            for (int i = 0; i <= Segments; i++)
            {
                double angle = 2 * Math.PI * (i % Segments) / Segments;
                p.Add(Center.X + Diameter / 2 * Math.Cos(angle), Center.Y + Diameter / 2 * Math.Sin(angle), Center.Z);
            }
            return p;
        }
    }

    public class Line : Entity
    {
        public Point3F Start;
        public Point3F End;

        public override void ApplyTransformation(Matrix4x4F m)
        {
            Start = m.Transform(Start);
            End = m.Transform(End);
        }
    }

    public class EntityIdentifier
    {
        public int ID;

        public EntityIdentifier(int id)
        {
            ID = id;
        }
    }

    public class ShapeList : List<Entity>
    {
        public bool CloneEntities;
        public bool ApplyTransformations;

        public void AddEntity(CADFile file, int id)
        {
            Entity e = file.FindPrimitive(id);
            if (CloneEntities)
                e = e.Clone();
            if (ApplyTransformations)
            {
                e.ApplyTransformation();
                e.Transform = Matrix4x4F.Identity;
            }
            Add(e);
        }
    }

    /// <summary>
    /// The drawing: its entities, each with an ID unique in the file, and its parts with their
    /// operations. It is saved as XML, with ExtraTypes naming the plug-ins' operation types.
    /// </summary>
    public class CADFile
    {
        public static List<Type> ExtraTypes;
        public Units DrawingUnits;
        public List<Entity> Entities = new List<Entity>();
        public List<CAMPart> Parts = new List<CAMPart>();
        [XmlIgnore] public bool Modified;
        [XmlIgnore] public CacheConflictAction CacheConflictAction;

        public CAMPart ActivePart
        {
            get { return Parts.FirstOrDefault(); }
        }

        public CAMPart EnsureActivePart(bool create)
        {
            if (ActivePart == null && create)
                Parts.Add(new CAMPart { Name = "Part1" });
            return ActivePart;
        }

        public Entity FindPrimitive(int id)
        {
            return Entities.Find(e => e.ID == id);
        }

        static XmlSerializer Serializer()
        {
            return new XmlSerializer(typeof(CADFile), ExtraTypes == null ? new Type[0] : ExtraTypes.ToArray());
        }

        public void Save(string path)
        {
            using (StreamWriter w = File.CreateText(path))
                Serializer().Serialize(w, this);
            Modified = false;
        }

        /// <summary>Reads the drawing at path into this one; each operation then knows its file and part.</summary>
        public void Open(string path)
        {
            CADFile read;
            using (StreamReader r = File.OpenText(path))
                read = (CADFile)Serializer().Deserialize(r);
            DrawingUnits = read.DrawingUnits;
            Entities = read.Entities;
            Parts = read.Parts;
            foreach (CAMPart part in Parts)
            {
                foreach (MachineOp op in part.MachineOps)
                {
                    op.Part = part;
                    op.CADFile = this;
                }
            }
        }
    }
}
