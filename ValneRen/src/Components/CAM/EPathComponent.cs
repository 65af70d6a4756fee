/*
 * Builds one machining path from a list of sheets, using the first sheet's size as the size every
 * other sheet must share. A single Bin is made from that size, and a SheetCollection then takes
 * the bin, the milling config, the thickness and a fixed Finish. Sheets are added to the
 * collection one by one, and any rejected sheet stops the solve with an error. The collection
 * produces the path, which then gets the nesting and screw flags from the inputs.
 */
using VelleNor.CAM.Models;
using VelleNor.CAM.Serializers;
using ValneRen.Params;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ValneRen.Components.CAM
{
    public class EPathComponent : GH_Component
    {

        public EPathComponent() : base("EPath", "EPath", "", "TalvidorTools", "CAM") { }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(new Param_Sheet(), "Sheet", "Sheet", "", GH_ParamAccess.list);
            // A thickness left unconnected falls back to 24.
            pManager.AddIntegerParameter("Thickness", "Thickness", "thickness of sheet", GH_ParamAccess.item, 24);
            pManager.AddParameter(new Param_MillingConfig(), "MillingConfig", "MillConfig", "", GH_ParamAccess.item);
            pManager.AddBooleanParameter("AutoNesting", "Nesting", "", GH_ParamAccess.item, true);
            pManager.AddBooleanParameter("AutoScrew", "Screw", "", GH_ParamAccess.item, true);
            Params.Input[1].Optional = true;
            Params.Input[2].Optional = true;
            Params.Input[3].Optional = true;
            Params.Input[4].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(new Param_EPath(), "EPath", "EPath", "", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            var sheets = new List<Sheet>();
            var thickness = 0;
            MillingConfig milling = null;
            bool nesting = true;
            bool screw = false;

            DA.GetDataList("Sheet", sheets);
            DA.GetData("Thickness", ref thickness);
            DA.GetData("MillingConfig", ref milling);
            DA.GetData("AutoNesting", ref nesting);
            DA.GetData("AutoScrew", ref screw);

            // The first sheet fixes the bin's width and depth, and the size check below compares
            // every sheet against these two values.
            var bin = new Bin(sheets[0].xSize, sheets[0].ySize, 1000);
            var bins = new List<Bin>() { bin };

            // With a single sheet there is nothing to compare, so the size check is skipped.
            if (sheets.Count > 1)
            {
                foreach (Sheet sheet in sheets)
                {
                    // Both sizes must match exactly: a sheet of 2400 by 1200 on a 2400 by 1220 bin
                    // fails here, and no path is produced.
                    if (sheet.xSize != bin.width || sheet.ySize != bin.depth)
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Sheet size must be same");
                        return;
                    }
                }
            }

            var finish = new Finish(true, true);
            var sheetCollection = new SheetCollection(bins, milling, thickness, finish);

            foreach (Sheet sheet in sheets)
            {
                // A false return from AddSheet ends the solve with the unique-id error, so a
                // repeated id yields no EPath output.
                if (!sheetCollection.AddSheet(sheet))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Sheet id must be unique");
                    return;
                }
            }

            var path = sheetCollection.CreatePath();
            // Both flags are set on the path after CreatePath, so the collection builds the path
            // without them.
            path.nesting = nesting;
            path.screw = screw;

            DA.SetData("EPath", path);
        }

        protected override Bitmap Icon => Properties.Resources.EPath;

        public override Guid ComponentGuid => new Guid("72e7c833-a997-48d9-8bff-1feefed8af07");
    }
}
