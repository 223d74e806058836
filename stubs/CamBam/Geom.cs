// Stand-in for the CamBam host program (not the real program): the geometry types LaserDotter uses.
using System;
using System.Xml.Serialization;

namespace CamBam.Geom
{
    public struct Point3F
    {
        [XmlAttribute] public double X;
        [XmlAttribute] public double Y;
        [XmlAttribute] public double Z;

        public Point3F(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Point3F Undefined
        {
            get { return new Point3F(double.NaN, double.NaN, double.NaN); }
        }

        internal double DistanceTo(Point3F p)
        {
            return Math.Sqrt((p.X - X) * (p.X - X) + (p.Y - Y) * (p.Y - Y) + (p.Z - Z) * (p.Z - Z));
        }
    }

    /// <summary>
    /// A 4 x 4 matrix, row by row. A point is a row vector multiplied on the left, so the
    /// translation is the last row.
    /// </summary>
    public class Matrix4x4F
    {
        [XmlAttribute] public double[] M = { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };

        public static Matrix4x4F Identity
        {
            get { return new Matrix4x4F(); }
        }

        public void Translate(double x, double y, double z)
        {
            M[12] += x;
            M[13] += y;
            M[14] += z;
        }

        public Point3F Transform(Point3F p)
        {
            return new Point3F(
                p.X * M[0] + p.Y * M[4] + p.Z * M[8] + M[12],
                p.X * M[1] + p.Y * M[5] + p.Z * M[9] + M[13],
                p.X * M[2] + p.Y * M[6] + p.Z * M[10] + M[14]);
        }
    }

    /// <summary>Only named by a method of LaserDotter that nothing calls.</summary>
    public class Surface
    {
    }
}
