/*
 * Builds one Sheet from an id, an outline rectangle, a list of elements and optional screw points.
 * The rectangle becomes the sheet's outline curve, and each element is added to the sheet in turn.
 * Screw points are then shifted so they are measured from the sheet position, and they are added
 * as one Screw. The sheet is output for the EPath component.
 */
using VelleNor.CAM.Elements;
using VelleNor.CAM.Models;
using ValneRen.Params;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace ValneRen.Components.CAM
{
    public class SheetComponent : GH_Component
    {
        public SheetComponent() : base("Sheet", "Sheet", "", "TalvidorTools", "CAM") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddIntegerParameter("Id", "Id", "", GH_ParamAccess.item);
            pManager.AddRectangleParameter("Region", "Region", "", GH_ParamAccess.item);
            pManager.AddParameter(new Param_Element(), "Elements", "Elements", "", GH_ParamAccess.list);
            pManager.AddPointParameter("Screws", "Screws", "ビス穴", GH_ParamAccess.list);
            Params.Input[3].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_Sheet());
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var id = 0;
            var region = new Rectangle3d();
            var elements = new List<IElement>();
            var screws = new List<Point3d>();

            DA.GetData("Id", ref id);
            DA.GetData("Region", ref region);
            DA.GetDataList("Elements", elements);
            DA.GetDataList("Screws", screws);

            // Only negative ids fail, so 0 is accepted as an id.
            if (id < 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Id must be greater than 0");
                return;
            }

            // The rectangle is passed to the Sheet as a NURBS curve.
            var sheet = new Sheet(id, region.ToNurbsCurve());

            foreach (var element in elements)
            {
                sheet.AddElement(element);
            }

            // The screw points are converted after every element has been added, and each is made
            // relative to the position returned here.
            var origin = sheet.GetSheetPosition();
            // Each point loses the origin's X and Y, and Z is dropped: a screw at (110, 220, 5)
            // with origin (100, 200) becomes (10, 20).
            var screwPoints = screws.Select(x => new Coord2d(x.X - origin.X, x.Y - origin.Y)).ToList();
            // The Screw is created only when at least one point came in, so a sheet with no screw
            // input has no Screw added.
            if(screwPoints.Count > 0)
            {
                var screw = new Screw(screwPoints);
                sheet.AddScrew(screw);
            }

            DA.SetData("Sheet", sheet);
        }


        protected override Bitmap Icon => Properties.Resources.Sheet;

        public override Guid ComponentGuid => new Guid("E8B0D4CE-35BA-48DF-A9A4-3DAACF96648F");
    }
}
