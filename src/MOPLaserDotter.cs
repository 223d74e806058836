/*
 * Defines a CamBam machining operation that turns selected point lists, polylines and circles into
 * concentric circular laser toolpaths. Its four CBValue settings (dot mode, step over, target
 * depth and laser width) are edited through properties. These refuse out-of-range values and fill
 * Default values from Params constants, with width and depth scaled by the shared
 * Params.unitsScale. The constructor that takes a file and objects sets that scale from the
 * drawing units. _GenerateToolpathsWorker builds one ToolpathSequence from PrimitiveIds through
 * CreateToolpathSequence and ComputeLaserDotterToolpath, orders it with DetermineCuttingOrder and
 * logs a length and time estimate. PostProcess then writes each path to G-code in that cut order.
 */
using System;

using System.Collections.Generic;

using System.ComponentModel;

using System.Drawing;

using System.Linq;



using System.Windows.Forms;



using CamBam;

using CamBam.CAD;

using CamBam.CAM;

using CamBam.Geom;

using CamBam.UI;

using CamBam.Values;

using CamBam.Util;



namespace LaserDotter
{
    [Serializable]
    public class MOPLaserDotter : MOPFromGeometry, IIcon

    {

        /********************* Stored values  *********************************/

        // these are saved automatically in the .cb file

        /* don't forget to setup the values in the copy constructor below */


        CBValue<double> stepOver;
        /// <summary>
        /// Z height at which every ring is placed. The setter accepts only values below 0.
        /// </summary>
        CBValue<double> targetDepth;        /* how far to go */
        /// <summary>
        /// Beam width in drawing units. It is subtracted from each ring's outer size and is also
        /// the unit StepOver is multiplied by.
        /// </summary>
        CBValue<double> laserWidth;



        /// <summary>
        /// When true, the points of a PointList become short two-point moves instead of rings.
        /// Polylines and circles ignore it.
        /// </summary>
        CBValue<bool> dotMode;

        /* logger variable - not serialized in .cb - */


        [NonSerialized]
        private Logger log = new CamBamLogger();

        /* method to enable or disable logging */

        internal void SetLogger(Logger newValue)

        {
            // Passing a NullLogger silences every log call this instance makes, since all of them
            // go through this field.
            log = newValue;
        }

        /********************************************************************/

        /********************** constructors//cloner **************************/

        /* standard constructor */

        public MOPLaserDotter()

        {

            // These Default values carry no number yet. The property setters fill the cache from
            // the Params constants when a Default is assigned.
            stepOver = CBValue<double>.Default;
            targetDepth = CBValue<double>.Default;
            laserWidth = CBValue<double>.Default;

            dotMode = CBValue<bool>.Default;
        }

        /* "copy" constructor used in method below */

        public MOPLaserDotter(MOPLaserDotter src)
            : base(src)

        {

            // All four settings must be carried over here, because Clone builds copies only
            // through this constructor.
            stepOver = src.stepOver;

            targetDepth = src.targetDepth;

            laserWidth = src.laserWidth;

            dotMode = src.dotMode;

        }

        /* constructor with params - called by AddMOP */


        public MOPLaserDotter(CADFile file,
            Object[] objects)

            : base(file, objects)
        {
            // Sets the shared Params.unitsScale from this file's drawing units, which the width
            // and depth setters use when scaling their defaults.
            setUnits();
        }

        /**************** end constructors/cloner ******************************/

        /**  MOP name displayed on cambam tree view */

        public override string MOPTypeName


        { get { return "LaserDotter"; } }


        /***************************** Icons *********************************/

        /** return an active image */

        Image IIcon.ActiveIconImage


        { get { return Properties.Resources.LaserDotter1; } }

        /* return a unique name to use as a key for the image list */

        string IIcon.ActiveIconKey
        { get { return "LaserDotter1"; } }

        /** inactive image */

        Image IIcon.InactiveIconImage
        {
            get { return Properties.Resources.LaserDotter0; }
        }

        /// <summary>
        /// The active and inactive keys differ, so the two images get separate entries in the image
        /// list.
        /// </summary>
        string IIcon.InactiveIconKey
        { get { return "LaserDotter0"; } }

        /****************************** end icons ************************************/


        /*********  property for laser dot  */

        [
           DisplayName("Dot Mode"),
           Description("Set Dot Mode"),
           DefaultValue(Params.DEFAULT_DOT_MODE),
           Category("Options")
        ]

        public CBValue<bool> DotMode
        {
            get
            {
                return dotMode;
            }
            set
            {
                dotMode = value;


                // A Default value has no concrete setting, so both its cache and its value are
                // filled from DEFAULT_DOT_MODE, the constant the DefaultValue attribute also
                // names.
                if (dotMode.IsDefault)

                {
                    dotMode.SetCache(Params.DEFAULT_DOT_MODE);

                    dotMode.Value = dotMode.Cached;
                }

                SetDirty();


            }
        }

        /// <summary>
        /// Follows the ShouldSerializeX naming pattern used by the property grid and XmlSerializer,
        /// so only settings that are not Default are written out.
        /// </summary>
        public bool ShouldSerializeDotMode()

        {
           log.Log(Params.FINEST, "ShouldSerializeDotMode(): {0}", !dotMode.IsDefault);

            return !dotMode.IsDefault;
        }


        /*********  property for step over to use (as a factor of the laser beam)  */

        [DisplayName("Step Over"),
            Description("Step over for laser"),
            DefaultValue(Params.DEFAULT_STEP_OVER),
            Category("Step Over")


            ]

        public CBValue<double> StepOver
        {
            get
            {
                return stepOver;
            }
            set
            {

                // A step over of zero or less is refused: the current value is kept and flagged
                // ForceEvaluate, and an error is logged. Default and other non-value states pass
                // through.
                if (value.IsValue && value.Value <= 0.0)

                {
                    stepOver.SetState(
                        CBValueStates.ForceEvaluate);
                    log.Log(Params.ERROR, "StepOver must be greater than 0.");

                    return;
                }

                stepOver = value;


                if (stepOver.IsDefault)

                {
                    // Step over is a multiple of the laser width rather than a length, so unlike
                    // width and depth its default is not multiplied by unitsScale.
                    stepOver.SetCache(Params.DEFAULT_STEP_OVER);
                    stepOver.Value = stepOver.Cached;
                }

                SetDirty();


            }
        }

        public bool ShouldSerializeStepOver()

        {
           log.Log(Params.FINEST, "ShouldSerializeStepOver(): {0}", !stepOver.IsDefault);

             return !stepOver.IsDefault;
        }

        /*********  property for laser target depth */

        [DisplayName("Target Depth"),
            Description("Target Depth for laser"),
            DefaultValue(Params.DEFAULT_TARGET_DEPTH),
            Category("Cutting Depth")]

        public CBValue<double> TargetDepth
        {
            get
            {
                return targetDepth;
            }
            set
            {
                // Only negative depths are accepted. A depth of 0 or above is refused the same way
                // as an invalid step over.
                if (value.IsValue && value.Value >= 0)

                {
                    targetDepth.SetState(
                        CBValueStates.ForceEvaluate);
                    log.Log(Params.ERROR, "Target Depth must be less than 0.");

                    return;
                }

                targetDepth = value;


                if (targetDepth.IsDefault)

                {
                    // The default depth is in millimetres and is scaled to drawing units. In
                    // inches, -0.1 × 0.03937 gives about -0.0039.
                    targetDepth.SetCache(Params.DEFAULT_TARGET_DEPTH * Params.unitsScale);
                    targetDepth.Value = targetDepth.Cached;
                }

                SetDirty();

            }
        }

        public bool ShouldSerializeTargetDepth()

        {
           log.Log(Params.FINEST, "ShouldSerializeTargetDepth(): {0}", !targetDepth.IsDefault);

            return !targetDepth.IsDefault;
        }

        /*********  property for laser beam width  */

        [DisplayName("Laser Width"),
            Description("Width of laser path"),
            DefaultValue(Params.DEFAULT_LASER_WIDTH),
            Category("Tool")

            ]

        public CBValue<double> LaserWidth
        {
            get
            {
                return laserWidth;
            }
            set
            {

                // Width must be positive. ComputeLaserDotterToolpath also checks for a width of
                // zero or less in the cached value.
                if (value.IsValue && value.Value <= 0.0)

                {
                    laserWidth.SetState(
                        CBValueStates.ForceEvaluate);
                    log.Log(Params.ERROR, "Laser width must be > 0.");


                    return;
                }

                laserWidth = value;


                if (laserWidth.IsDefault)

                {
                    // With unitsScale 1.0 (millimetres) the default width is 0.2. In thousandths
                    // it becomes 0.2 × 39.37, about 7.87.
                    laserWidth.SetCache(Params.DEFAULT_LASER_WIDTH * Params.unitsScale);
                    laserWidth.Value = laserWidth.Cached;
                }

                SetDirty();


            }
        }


        public bool ShouldSerializeLaserWidth()

        {
           log.Log(Params.FINEST, "ShouldSerializeLaserWidth(): {0}", !laserWidth.IsDefault);

             return !laserWidth.IsDefault;
        }
        /******************* End of properties  ***********************/


        /** CBamValue overridden method */

        public override bool EvaluateAutoCBValue(ICBValue toset, string name)

        {
           // Only logs which auto value is being evaluated. The evaluation itself is left to the
           // base class.
           log.Log(Params.FINEST, "EvaluateAutoValue {0}", name);

            

            return base.EvaluateAutoCBValue(toset, name);
        }



        /// <summary>
        /// The setters call this so the CAD file shows unsaved changes. While CADFile is null,
        /// nothing is marked.
        /// </summary>
        private void SetDirty()
        {
            if (CADFile != null)
            {
                CADFile.Modified = true;
            }
        }

        /// <summary>
        /// Goes through the copy constructor, so a clone keeps the base settings and the four laser
        /// settings.
        /// </summary>
        public override MachineOp Clone()
        {
            return new MOPLaserDotter(this);
        }

        /*****  generate path method *******************/
        protected override void _GenerateToolpathsWorker()

        {

            // Any exception is shown to the user, sets the Error status and is passed to the
            // application's handler. _GenerateToolpathsFinal runs in every case.
            try

            {
                // Old paths are cleared first, so an operation with no primitives ends with no
                // toolpaths rather than stale ones.
                ClearToolpaths();

                // check if there are primitives

                if (PrimitiveIds.Length == 0)
                    return;

                 // Rings for all primitives go into this one sequence, which is stored on the
                 // operation before it is ordered.
                 ToolpathSequence tpseq = CreateToolpathSequence(PrimitiveIds);
               

                 // 2D

                 SetToolpathSequence(tpseq);

                 DetermineCuttingOrder(tpseq);

                 // Rapids are detected after the cut order is built, using the operation's
                 // distance threshold.
                 tpseq.DetectRapids(
                                 this, GetDistanceThreshold());


                 /*  estimate total time */

               
                    double rapid = tpseq.GetRapidDistance();
                    double distance = tpseq.GetToolpathDistance();

                    // Rapid length is divided by machineRapid scaled to drawing units, and cut
                    // length by the cut feed rate. For example, 500 of rapids at 1000 plus 300 of
                    // cut at 150 gives 0.5 + 2 = 2.5.
                    double timeEstimate = rapid / (Params.machineRapid * Params.unitsScale)
                                  + distance / CutFeedrate.Cached;

                    // The sum is treated as minutes, so 2.5 prints as 00:02:30.
                    TimeSpan t = TimeSpan.FromMinutes(timeEstimate);



                    log.Log(
                        "Rapids Distance = " + string.Format("{0:0.00}", rapid) +
                        "   Tool Path  Distance = " + string.Format("{0:0.00}", distance));

                    log.Log(
                      "Estimated time (H:M:S)= " + t.ToString(@"hh\:mm\:ss"));


                // The status moves to ToolpathsGenerated only from Ready, so other states are left
                // as they are.
                if (MachineOpStatus == MachineOpStatus.Ready)

                {
                    MachineOpStatus = MachineOpStatus.ToolpathsGenerated;



                }




            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "ERROR: " + ex.ToString());

                MachineOpStatus = MachineOpStatus.Error;
                ThisApplication.HandleException(ex);
            }
            finally
            {
                _GenerateToolpathsFinal();
            }
        }

        /* this sets the global units.

         * this is important as the laser dot size is unit
         * dependent
         */

        private void setUnits()


        {
            // Units are matched by enum name. A unit not listed leaves unitsScale at its previous
            // value, which is shared by every instance.
            CamBam.CAD.Units units = this._CADFile.DrawingUnits;


            /** see CamBam.CAD.Units enum type */

            if (units.ToString().Equals("Millimeters"))
            {
                // Millimetres are the base unit of the Params defaults, so nothing is scaled.
                Params.unitsScale = 1.0;
                
                return;
            }

            if (units.ToString().Equals("Inches"))

            {
                // Millimetres to inches: 1 mm is about 0.03937 in.
                Params.unitsScale =
                    0.03937;

                return;
            }

            if (units.ToString().Equals("Centimeters"))

            {
                // One millimetre is a tenth of a centimetre.
                Params.unitsScale =
                    1.0 / 10.0;

                return;
            }

            if (units.ToString().Equals("Meters"))

            {
                // One millimetre is a thousandth of a metre.
                Params.unitsScale =
                    1.0 / 1000.0;

                return;
            }

            if (units.ToString().Equals("Thousandths"))

            {
                // One millimetre is about 39.37 thousandths of an inch.
                Params.unitsScale =
                    39.37;

                return;
            }

        }


        /// <summary>
        /// Collects cloned copies of the selected primitives with their transformations applied, so
        /// the drawing's own primitives are left untouched.
        /// </summary>
        private ShapeList CreateShapeList()
        {
            ShapeList shapeList = new ShapeList();
            shapeList.CloneEntities = true;
            shapeList.ApplyTransformations = true;


            foreach (int id in PrimitiveIds)
            {
  
                shapeList.AddEntity(_CADFile, id);
            }

            return shapeList;
        }

        /// <summary>
        /// Walks the ids in order, writes each supported primitive's transform into its geometry
        /// and appends its rings or dots to the one sequence passed in.
        /// </summary>
        private ToolpathSequence CreateToolpathSequence(
            int[] ids)
        {
            ToolpathSequence tpseq = new ToolpathSequence(this);
           
            
            // generate toolpaths
       
            foreach (int id in ids)
            {
              
                // Each id is looked up in the CAD file at generation time, so the paths follow the
                // current geometry.
                object obj = _CADFile.FindPrimitive(id);

              

                if (obj is PointList
                    || obj is Polyline
                    || obj is Circle)

                {
  

                    // The transform is applied to the drawing's own primitive and then reset to
                    // identity. Centres and sizes are therefore read in drawing coordinates, and
                    // applying the transform again changes nothing.
                    if (obj is PointList)

                    {
                        PointList p = (PointList)obj;

                        p.ApplyTransformation();

                        p.Transform = Matrix4x4F.Identity;
                    }

                    if (obj is Polyline)

                    {
                        Polyline p = (Polyline)obj;

                        p.ApplyTransformation();

                        p.Transform = Matrix4x4F.Identity;
                    }

                    if (obj is Circle)

                    {
                        Circle p = (Circle)obj;

                        p.ApplyTransformation();

                        p.Transform = Matrix4x4F.Identity;
                    }


                    ComputeLaserDotterToolpath(tpseq, obj);

                }
                else
                {
                    // An unsupported primitive is skipped with an error and clears the shared
                    // validSelection flag, while the remaining ids are still processed.
                    log.Log(Params.ERROR, "I don't know what to do with a {0}", obj.GetType());
                    Params.validSelection = false;
                }
            }

            return tpseq;
        }

        /// <summary>
        /// Every path added here uses the same fixed entity, sub-poly and poly ids, together with
        /// the primitive's own ID.
        /// </summary>
        private void ComputeLaserDotterToolpath(
            ToolpathSequence tseq,
            object item)

        {

            int entityid  = 0;
            int subpolyid = 0;

            EntityIdentifier primid
                = new EntityIdentifier(((Entity)item).ID);

           


            int polyid = -1;

            // The settings are read from their cached values once per primitive.
            double toolDia = LaserWidth.Cached;

            bool dotMode = DotMode.Cached;





            // A width of zero or less falls back to the unscaled millimetre default, and the user
            // is told.
            if (toolDia <= 0)
            {
                toolDia = Params.DEFAULT_LASER_WIDTH;
                MessageBox.Show("Laser Width must be > 0.0, it has been set to: " + toolDia);
            }
            // Step over is a factor of the width, and each ring's radius shrinks by this amount.
            // The default factor 1 with width 0.2 gives 0.2.
            double stepover = StepOver.Cached * toolDia;



            // A step over of zero or less falls back to 1.0, and the user is told.
            if (stepover <= 0)
            {
                stepover = 1.0;
                MessageBox.Show("Step Over  must be > 0.0, it has been set to: " + stepover);
            }


            double targetDepth = TargetDepth.Cached;

          

           

            /* check the type of object selected */

            if (item is PointList)

            {
                foreach (CamBam.Geom.Point3F pt in
                    ((PointList)item).Points)


                {
                    // In dot mode each point becomes a two-point polyline from the point to an
                    // offset of a fifth of the width in both X and Y. With width 0.2 it runs from
                    // (1,1) to (1.04,1.04), and no rings are made.
                    if (dotMode)

                    {
                        /*  a small circle top make the laser move */
                        Polyline dot = new Polyline();
                        // The dot keeps the point's own Z rather than the target depth.
                        dot.Add(pt.X, pt.Y, pt.Z);

                        dot.Add(pt.X + toolDia/5, pt.Y + toolDia / 5, pt.Z);

                        tseq.Add(entityid, subpolyid,
                              primid, polyid, dot,
                              dot.Direction, Point3F.Undefined,
                               0);

                        continue;

                    }

                    // The point's |Z| is the outer size of its rings; |Z| <= width gives no rings.
                    // Ring diameters run efocus − width, shrinking by 2 × stepover until efocus is
                    // no more than the width. For Z -1, width 0.2 and step 0.2 that gives rings of
                    // 0.8 and 0.4.
                    double depth = Math.Abs(pt.Z);
                    double efocus = depth;

                    if (depth > toolDia)  // override settings for pt z
                    {
                        // A do-while, so any depth over the width yields at least one circle.
                        do
                        {
                            Circle c  = new Circle();
                            c.Diameter = efocus - toolDia;
                       
                            // The ring sits at the point's X and Y but at the target depth. The
                            // point's Z only sets the ring size.
                            c.Center = new Point3F(pt.X,pt.Y,targetDepth);

                            Polyline laserpoly = c.ToPolyline();

                            /* add to */

                            tseq.Add(entityid, subpolyid,
                                primid, polyid, laserpoly, laserpoly.Direction,
                                Point3F.Undefined, 0);

                            efocus -= 2*stepover;
                        } while ((efocus ) > toolDia);

                    }





                }

            }

            if (item is Polyline)

            {
                // A polyline becomes rings around its centroid, sized by the mean of its
                // bounding-box width and height. A 2 × 1 box gives 1.5, and with width 0.2 and
                // step 0.2 that makes rings of 1.3, 0.9, 0.5 and 0.1.
                Point3F pt =
               ((Polyline)item).
               GetCentroid();

                double centrex = pt.X;
                double centrey = pt.Y;



                Point3F min = new Point3F();

                Point3F max = new Point3F();

                ((Polyline)item).GetExtrema(
                    ref min,
                    ref max);

                double meanSize = 
                    ((max.X - min.X) + 
                    (max.Y - min.Y)) / 2;

                double depth = Math.Abs(meanSize);

                 double efocus = depth;

                if (depth  > toolDia)   // override settings for pt z

                {
                    do
                    {
                        Circle c = new Circle();
                        c.Diameter = efocus - toolDia;

                        c.Center = new Point3F(centrex, centrey, targetDepth);

                        Polyline laserpoly = c.ToPolyline();

                        /* add to */

                        tseq.Add(entityid, subpolyid,
                            primid, polyid, laserpoly, laserpoly.Direction,
                            Point3F.Undefined, 0);

                        efocus -= 2 * stepover;
                    } while ((efocus) > toolDia);

                }




            }

            if (item is Circle)

            {
                // A circle becomes rings at its centre, starting at its own diameter less the
                // width. Diameter 2, width 0.5 and factor 0.5 (step 0.25) give rings of 1.5, 1.0
                // and 0.5.
                double centrex = ((Circle)item).Center.X;
                double centrey = ((Circle)item).Center.Y;

                double diameter = ((Circle)item).Diameter;

                double depth = Math.Abs(diameter);

                double efocus = depth;


                // A circle no wider than the laser produces no path.
                if (depth > toolDia)  // override settings for pt z

                {
                        do
                        {
                         Circle c = new Circle();
                         c.Diameter = efocus - toolDia;

                         c.Center = new Point3F(centrex, centrey, targetDepth);

                        Polyline laserpoly = c.ToPolyline();
                        /* add to */

                        tseq.Add(entityid, subpolyid,
                            primid, polyid, laserpoly, laserpoly.Direction,
                            Point3F.Undefined, 0);

                        efocus -= 2*stepover;

                        } while ((efocus) > toolDia);

                }




            }


        }

        /** compute the toolpath surfaces */

        private List<Surface> ComputeCutSurfaces(
            List<CamBam.CAM.ToolpathItem> tpil)

        {
            List<Surface> surfaceList =
                new List<Surface>();

 
            foreach (var tpi in tpil)

            {

            }

            return surfaceList;

        }

        /// <summary>
        /// Adds nothing to the base pre-processing.
        /// </summary>
        public override bool PreProcess(
           MachineOpToGCode gcg)

        {
            return base.PreProcess(gcg);
        }
        /** something is done here to work out the default
         * stock height - not sure what it does but is important
         */
        public override void PostProcess(
            MachineOpToGCode gcg)

        {
            
            // The stock surface setting becomes the generator's default stock height before any
            // path is written.
            gcg.DefaultStockHeight =
                StockSurface.Cached;


            if (Toolpaths2 != null)

            {
                // Paths are written in the CutOrder built by DetermineCuttingOrder, not in the
                // order they were added.
                foreach (int ndx in
                    Toolpaths2.CutOrder)

                {
                    ToolpathItem tpi =
                        Toolpaths2.Toolpaths[ndx];

                 

                    Polyline poly = tpi.Toolpath;


                    // A path with a Z offset is cloned before it is moved, so the stored toolpath
                    // stays unchanged. A zero offset writes the stored polyline as it is.
                    if (tpi.ZOffset != 0)
                    {
                        poly = (Polyline)poly.Clone();


                        Matrix4x4F m =
                                        new Matrix4x4F();

                        m.Translate(0, 0, tpi.ZOffset);

                        poly.ApplyTransformation(m);
                    }

                    gcg.AppendPolyLine(poly, Double.NaN);

                        


                }

            }
            


            // The base post-processing runs only after all of this operation's paths are written.
            base.PostProcess(gcg);
        }

        /** determine the cutting order - taken from MOPHole */

        internal void DetermineCuttingOrder(ToolpathSequence tseq)

        {
            // ToolDiameter here is the operation's tool diameter setting, separate from the
            // LaserWidth that sizes the rings.
            tseq.UseSplitPoint3D = true;
            tseq.ToolDiameter = ToolDiameter.Cached;
            // Simple keeps the added order with both milling directions. Optimised uses the
            // inside-first ordering with the spindle direction. Any other mode falls to
            // BuildSimpleCutOrder.
            if (OptimisationMode.Cached ==
                OptimisationModes.Simple)


            {
                tseq.BuildCutOrder(
                    CutOrderingOption.No_Sorting,
                    MillingDirectionOptions.Both_Directions,
                    GetDistanceThreshold(),
                    StartPoint);
            }
            else if (OptimisationMode.Cached ==
                OptimisationModes.Optimised)

            {

                tseq.BuildCutOrderEx_Inside(
                                CutOrderingOption.No_Sorting,
                                MillingDirectionOptions.Both_Directions,
                                this.SpindleDirection.Cached,
                                GetDistanceThreshold(),
                                StartPoint,
                                 InsideOutsideOptions.Cut_Inside_First);
            }
            else
            {
                tseq.BuildSimpleCutOrder();
            }
           
        }

    }
}    
