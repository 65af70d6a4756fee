/*
 * Grasshopper component that packs Brep parts into rectangular sheets by their outline curves and
 * lays the filled sheets out in rows. Each input Brep is copied, optionally aligned, turned into
 * an outline and offset by the spacing. RectPacker then packs these outlines against a list
 * holding one bin, shrunk by the clearance on every side. When enabled, parts that still do not
 * fit are cut into bin-sized pieces and packed again. Placements are grouped by bin number, and
 * each group becomes a Sheet with its outline, screw points and moved Breps. PartPosition carries
 * one placement from the packer into that layout step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelleNor.CAM.Elements;
using VelleNor.CAM.Models;
using VelleNor.Engine;
using ValneRen.RectPack;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Newtonsoft.Json;
using Rhino.Geometry;

namespace ValneRen.Components.Nesting;

public class FastNestingComponent : GH_Component
{
    public FastNestingComponent()
        : base(
            "FastNesting",
            "FastNest",
            "Run Nesting using Rectangle Packing",
            "TalvidorTools",
            "Nesting"
        ) { }

    /// <summary>
    /// Registers eleven inputs whose defaults repeat the local defaults in SolveInstance, so a
    /// default changed in one place should be changed in the other.
    /// </summary>
    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddBrepParameter(
            "NestingGeometries",
            "NG",
            "Nesting Geometries",
            GH_ParamAccess.list
        );

        // Bin sizes are whole numbers; the packable area is each size minus twice the clearance,
        // so 1820 x 910 with clearance 5 gives 1810 x 900.
        pManager.AddIntegerParameter(
            "BinWidth",
            "W",
            "Width of Bin (default = 1820)",
            GH_ParamAccess.item,
            1820
        );
        pManager.AddIntegerParameter(
            "BinHeight",
            "H",
            "Length of Bin (default = 910)",
            GH_ParamAccess.item,
            910
        );
        pManager.AddNumberParameter(
            "SheetClearance",
            "Clearance",
            "Sheet Clearance (default = 5)",
            GH_ParamAccess.item,
            5
        );
        pManager.AddBooleanParameter(
            "AlignToMinimum",
            "Am",
            "Align Geometries to Minimum Bounding Box",
            GH_ParamAccess.item,
            false
        );
        // The full value is used as the offset distance of each outline before packing; zero or
        // less packs the raw outline.
        pManager.AddNumberParameter(
            "Spacing",
            "Sp",
            "Spacing between parts (default = 15)",
            GH_ParamAccess.item,
            15
        );

        pManager.AddBooleanParameter(
            "ShowId",
            "ShowId",
            "Show Parts Id (default = false)",
            GH_ParamAccess.item,
            false
        );

        pManager.AddPointParameter(
            "SheetPoint",
            "SheetPt",
            "Sheet Start Point (default = Origin)",
            GH_ParamAccess.item,
            Point3d.Origin
        );

        // Values below 1 are raised to 1 in SolveInstance.
        pManager.AddIntegerParameter(
            "Rows",
            "Rows",
            "Number of Sheet Rows (default = 1)",
            GH_ParamAccess.item,
            1
        );

        pManager.AddBooleanParameter(
            "DivideParts",
            "Divdie",
            "Divide oversized parts (default = false)",
            GH_ParamAccess.item,
            false
        );

        pManager.AddBooleanParameter(
            "RotateParts",
            "Rotate",
            "Rotate parts 90 degrees while packing (default = false)",
            GH_ParamAccess.item,
            false
        );

        // Only index 0, the geometry list, stays required; indices 1 to 10 fall back to the
        // defaults given at registration.
        pManager[1].Optional = true;
        pManager[2].Optional = true;
        pManager[3].Optional = true;
        pManager[4].Optional = true;
        pManager[5].Optional = true;
        pManager[6].Optional = true;
        pManager[7].Optional = true;
        pManager[8].Optional = true;
        pManager[9].Optional = true;
        pManager[10].Optional = true;
    }

    /// <summary>
    /// Outputs 2 and 4 are trees that SolveInstance sets by index, so their positions in this order
    /// must not shift.
    /// </summary>
    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddParameter(new Params.Param_Sheet(), "Sheet", "S", "Sheet", GH_ParamAccess.list);
        pManager.AddCurveParameter(
            "SheetCurves",
            "SC",
            "Sheet Curves",
            GH_ParamAccess.list
        );
        pManager.AddGenericParameter(
            "NestedGeometriesTree",
            "NG",
            "All Nested Geometries",
            GH_ParamAccess.tree
        );
        pManager.AddGeometryParameter(
            "UnNestedGeometries",
            "UNG",
            "All UnNested Geometries",
            GH_ParamAccess.list
        );
        pManager.AddGenericParameter(
            "ResultTree",
            "T",
            "Result as Tree",
            GH_ParamAccess.tree
        );
        pManager.AddGeometryParameter(
            "SheetNumbers",
            "SheetNo",
            "Sheet Numbers",
            GH_ParamAccess.list
        );
        pManager.AddGenericParameter(
            "Ids",
            "Ids",
            "Ids",
            GH_ParamAccess.list
        );
    }

    /// <summary>
    /// Packs once, optionally divides and repacks the leftovers, then walks the placements bin by
    /// bin to build sheets, text and moved Breps. All sheet positions derive from sheetStartPoint
    /// plus running X and Y offsets.
    /// </summary>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
        // X advances by the inner width plus edgeOffset, so a 1820-wide sheet with clearance 5
        // moves the next one 1810 + 100 = 1910 along, leaving a 90 gap between outlines.
        var edgeOffset = 100d;
        // Used both as the Y gap between rows and to size the sheet numbers: 0.75 x 200 = 150
        // tall, set 40 below the sheet corner.
        var sheetStep = 200d;
        var sheetClearance = 5d;

        var screwAllowance = 13d;

        var nestingGeometries = new List<Brep>();

        var spacing = 15d;

        var alignGeometries = false;

        var showPartIds = false;

        var binWidth = 1820;
        var binHeight = 910;

        var divideOversizedParts = false;

        var sheetStartPoint = Point3d.Origin;

        var rows = 1;

        var rotateParts = false;

        DA.GetData("BinWidth", ref binWidth);
        DA.GetData("BinHeight", ref binHeight);

        DA.GetData("SheetClearance", ref sheetClearance);
        DA.GetData("Spacing", ref spacing);

        // Null entries in this list are skipped by PrepareNestingGeometries, so part ids count
        // only non-null Breps and can differ from input indices.
        DA.GetDataList("NestingGeometries", nestingGeometries);

        DA.GetData("ShowId", ref showPartIds);
        DA.GetData("AlignToMinimum", ref alignGeometries);
        DA.GetData("SheetPoint", ref sheetStartPoint);

        DA.GetData("Rows", ref rows);

        DA.GetData("DivideParts", ref divideOversizedParts);
        DA.GetData("RotateParts", ref rotateParts);

        // Also guards the integer division below, which would throw if rows were 0.
        rows = Math.Max(rows, 1);

        var partCurves = new List<Curve>();
        var offsetPartCurves = new List<Curve>();
        var alignedBreps = new List<Brep>();

        var subDividedParts = new Dictionary<string, Brep>();

        // The three lists are filled in step, one entry per non-null input Brep.
        PrepareNestingGeometries(nestingGeometries, alignGeometries, spacing, ref alignedBreps, ref partCurves, ref offsetPartCurves);

        // Bin 0 gets the inner size, so every placement position is measured from inside the
        // clearance margin.
        var bin = new RectBin(0, binWidth - 2.0 * sheetClearance, binHeight - 2.0 * sheetClearance);

        var parts = new List<RectPart>();
        // The part id is the index into alignedBreps and offsetPartCurves, which stay aligned
        // because PrepareNestingGeometries adds a null curve rather than skipping; null curves are
        // left out of packing but still keep their index.
        for (var i = 0; i < offsetPartCurves.Count; i++)
        {
            var offsetCurve = offsetPartCurves[i];
            if (offsetCurve == null)
                continue;

            parts.Add(new RectPart(i, offsetCurve, 0));
        }

        var bins = new List<RectBin> { bin };

        var packer = new RectPacker(bins, parts, rotateParts);
        var placementResult = packer.Run();

        var placements = placementResult.placements;
        var unPlacedParts = placementResult.unplaced;

        // Each unplaced part is cut by SubDivideBreps into pieces sized to the inner bin. The
        // pieces keep the parent's id with sub ids from 1, and are stored under keys such as "3-1"
        // and "3-2" for part 3.
        if (divideOversizedParts && unPlacedParts.Count > 0)
        {
            // sub divide parts
            var dividedParts = new List<RectPart>();
            foreach (var unPlacedPart in unPlacedParts)
            {
                var part = unPlacedPart.Part;
                // The whole aligned Brep of the parent is divided, not an earlier piece.
                var subBreps = NestingUtility.SubDivideBreps(alignedBreps[part], spacing, binWidth - 2.0 * sheetClearance, binHeight - 2.0 * sheetClearance);

                if (spacing > 0)
                {
                    for (var j = 0; j < subBreps.Count; j++)
                    {
                        var id = part + "-" + (j + 1);
                        var curve = NestingUtility.OffsetCurve(NestingUtility.ConvertBrepToCurve(subBreps[j]), spacing);
                        dividedParts.Add(new RectPart(part, curve, j + 1));
                        // An existing key is overwritten instead of added, because Dictionary.Add
                        // throws on a duplicate key.
                        if (subDividedParts.ContainsKey(id))
                            subDividedParts[id] = subBreps[j];
                        else
                            subDividedParts.Add(id, subBreps[j]);
                    }
                }
                else
                {
                    for (var j = 0; j < subBreps.Count; j++)
                    {
                        var id = part + "-" + (j + 1);
                        var curve = NestingUtility.ConvertBrepToCurve(subBreps[j]);
                        dividedParts.Add(new RectPart(part, curve, j + 1));
                        if (subDividedParts.ContainsKey(id))
                            subDividedParts[id] = subBreps[j];
                        else
                            subDividedParts.Add(id, subBreps[j]);
                    }

                }
            }

            // Re pack
            var dividedPacker = new RectPacker(bins, dividedParts, rotateParts);
            // The second run gets the same bins list but only the pieces. Its placements are
            // appended to the first run's, and its leftovers replace the old unplaced list, so a
            // divided parent stops counting as unplaced unless one of its pieces fails.
            var subPlacementResult = dividedPacker.Run();
            var subPlacements = subPlacementResult.placements;
            placements.AddRange(subPlacements);
            unPlacedParts = subPlacementResult.unplaced;
        }

        // Checked after any second run, so only what is still left over triggers the warning.
        if (unPlacedParts.Count > 0)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "配置できないパーツがあります。");
        }

        var resultTree = new DataTree<int>();
        var nestingGeometriesTree = new DataTree<Brep>();

        var sheets = new List<Sheet>();
        var sheetCurves = new List<Curve>();
        var nestedGeometries = new List<GeometryBase>();
        var unNestedGeometries = new List<GeometryBase>();
        var idDots = new List<TextDot>();
        var sheetNos = new List<TextEntity>();

        // Both dictionaries are keyed by bin number; placedLists keeps full positions, usedParts
        // only parent part ids.
        var placedLists = new Dictionary<int, List<PartPosition>>();

        var usedParts = new Dictionary<int, List<int>>();

        foreach (var unplaced in unPlacedParts)
        {
            var part = unplaced.Part;
            // An unplaced piece adds its whole parent Brep, once per unplaced piece; the bounds
            // check skips ids outside alignedBreps.
            if (part < alignedBreps.Count)
            {
                unNestedGeometries.Add(alignedBreps[part]);
            }
        }

        foreach (var placement in placements)
        {
            var position = new PartPosition
            {
                PartId = placement.Part,
                SubId = placement.SubPart,
                Position = placement.Position,
                Rotation = placement.Rotation
            };

            if (!placedLists.ContainsKey(placement.Bin))
                placedLists[placement.Bin] = new List<PartPosition>();

            placedLists[placement.Bin].Add(position);

            if (!usedParts.ContainsKey(placement.Bin))
                usedParts[placement.Bin] = new List<int>();

            usedParts[placement.Bin].Add(placement.Part);
        }

        // One branch {bin} per bin holds parent part ids, so pieces of one part repeat its id in
        // that branch.
        foreach (var pair in usedParts)
        {
            var path = new GH_Path(pair.Key);

            foreach (var part in pair.Value)
            {
                resultTree.Add(part, path);
            }
        }


        var num = 0;

        // Sheets per row, rounded up: 5 sheets in 2 rows gives 5 / 2 = 2, plus 1 for the
        // remainder, so 3.
        var rowNum = placedLists.Count / rows;
        if (placedLists.Count % rows != 0)
        {
            rowNum++;
        }

        var placedLocation = sheetStartPoint;

        foreach (var pair in placedLists)
        {
            var binNum = pair.Key;

            // A row starts when the bin number is a multiple of rowNum. With rowNum 3, bins 3 and
            // 6 begin rows 1 and 2, each moved down by (binHeight + sheetStep), so 1110 per row
            // for a 910 sheet. The test uses bin numbers, not a count of sheets drawn.
            if (binNum != 0 && binNum % rowNum == 0)
            {
                num++;
                placedLocation = new Point3d(sheetStartPoint.X, sheetStartPoint.Y - (binHeight + sheetStep) * num,
                    sheetStartPoint.Z);
            }

            // Inner size plus twice the clearance gives back the full bin size for the drawn
            // outline.
            var innerBinHeight = binHeight - 2.0 * sheetClearance;
            var innerBinWidth = binWidth - 2.0 * sheetClearance;

            // output sheet Curve
            var rectCurve = NestingUtility.CreateRectangleCurve(placedLocation, innerBinWidth + 2.0 * sheetClearance,
                innerBinHeight + 2.0 * sheetClearance);

            sheetCurves.Add(rectCurve);

            var sheetNo = new TextEntity
            {
                RichText = pair.Key.ToString(),
                TextHeight = sheetStep * 0.75,
                Plane = new Plane(new Point3d(placedLocation.X, placedLocation.Y - sheetStep * 0.2, placedLocation.Z), Vector3d.ZAxis)
            };

            sheetNos.Add(sheetNo);

            // Half the screw allowance (6.5) is passed as the screw inset from the sheet edge. The
            // points are built from the origin: screws, like element paths, are sheet-local.
            var screw = new Screw(NestingUtility
                .CreateScrewPoints(Point3d.Origin, screwAllowance / 2, innerBinWidth + 2.0 * sheetClearance, innerBinHeight + 2.0 * sheetClearance)
                .Select(s => new Coord2d(s.X, s.Y)).ToList());

            // The sheet takes the bin number as its id and the full-size outline as a NURBS curve.
            var sheet = new Sheet(pair.Key, rectCurve.ToNurbsCurve());
            sheet.AddScrew(screw);

            foreach (var location in pair.Value)
            {
                var partId = location.PartId;
                var subId = location.SubId;

                var partIdText = partId.ToString();

                // Ids outside alignedBreps produce no element, curve or dot for this placement.
                if (alignedBreps.Count > partId)
                {
                    // This brep, a copy of the input, is moved in place by Transform and Translate
                    // below. A part placed more than once would be moved again from where it
                    // already sits.
                    var brep = alignedBreps[partId];

                    // If divided part
                    if (subId > 0)
                    {
                        // Built in the same "part-sub" form as the keys stored during division; a
                        // missing key falls back to the whole parent Brep.
                        var subKey = partId + "-" + subId;
                        if (subDividedParts.ContainsKey(subKey))
                        {
                            brep = subDividedParts[subKey];
                        }

                        partIdText = subKey;
                    }

                    // Rotation arrives in degrees and is turned about the world origin before the
                    // move, so 90 becomes π/2.
                    var xForm = Transform.Rotation(
                        (location.Rotation * Math.PI) / 180d,
                        Point3d.Origin);

                    // Position inside the bin plus clearance plus sheet corner: position (100,
                    // 50), clearance 5 and a sheet at (1910, 0) give a move of (2015, 55, 0). Z is
                    // 0, so the Brep keeps its height after alignment.
                    var vec = new Vector3d(
                        location.Position.x + sheetClearance + placedLocation.X,
                        location.Position.y + placedLocation.Y + sheetClearance,
                            0);

                    brep.Transform(xForm);
                    brep.Translate(vec);

                    var element = new BrepElement(brep);

                    sheet.AddElement(element);
                    nestedGeometries.Add(brep);

                    // Branches follow parent part ids, so all pieces of a divided part land in one
                    // branch.
                    var path = new GH_Path(partId);
                    nestingGeometriesTree.Add(brep, path);

                    if(showPartIds)
                    {
                        // The id dot sits at the area centroid of the first curve taken from the
                        // bottom face of the moved Brep.
                        var bottomSurface = VelleNor.Engine.BrepAlignment.GetBottomSurface(brep);
                        if (bottomSurface != null)
                        {
                            var curves = VelleNor.Engine.BrepAlignment.GetCurvesFromBrep(bottomSurface, false, true);

                            var prop = AreaMassProperties.Compute(curves[0]);

                            if (prop != null)
                            {
                                var idText = new TextDot(partIdText, prop.Centroid);
                                idDots.Add(idText);
                            }
                        }
                    }
                }
            }

            sheets.Add(sheet);

            // Moves the next sheet right by the inner width plus edgeOffset.
            placedLocation.X = placedLocation.X + innerBinWidth + edgeOffset;
        }
        DA.SetDataList("Sheet", sheets);
        DA.SetDataList("SheetCurves", sheetCurves);

        // Trees are set by output index: 2 is NestedGeometriesTree and 4 is ResultTree, matching
        // the registration order.
        DA.SetDataTree(2, nestingGeometriesTree);
        DA.SetDataList("UnNestedGeometries", unNestedGeometries);
        DA.SetDataTree(4, resultTree);
        DA.SetDataList("SheetNumbers", sheetNos);
        DA.SetDataList("Ids", idDots);
    }

    /// <summary>
    /// Appends to the lists passed in and never clears them, so the caller must pass empty lists to
    /// keep indices starting at 0.
    /// </summary>
    private void PrepareNestingGeometries(List<Brep> geometries, bool alignGeometries, double spacing,
        ref List<Brep> alignedBreps, ref List<Curve> partCurves, ref List<Curve> offsetPartCurves)
    {
        // Convert Breps To Curves
        for (var i = 0; i < geometries.Count; i++)
        {
            var geometry = geometries[i];
            if (geometry == null)
                continue;

            // A copy is aligned and placed, so the input Brep stays where it is and a second
            // solution starts from it again.
            var targetBrep = geometry.DuplicateBrep();

            // Alignment returns a new Brep that replaces the copy.
            if (alignGeometries)
            {
                var alignment = new BrepAlignment(targetBrep);
                targetBrep = alignment.AlignBrep();
            }

            alignedBreps.Add(targetBrep);

            var curve = NestingUtility.ConvertBrepToCurve(targetBrep);

            if (curve == null)
            {
                partCurves.Add(null);
                offsetPartCurves.Add(null);
                continue;
            }

            partCurves.Add(curve);

            // A positive spacing packs the offset outline, while the plain outline is still kept
            // in partCurves.
            if (spacing > 0)
            {
                var offsetCurve = NestingUtility.OffsetCurve(curve, spacing);
                offsetPartCurves.Add(offsetCurve);
            }
            else
            {
                offsetPartCurves.Add(curve);
            }
        }
    }

    /// <summary>
    /// Grasshopper identifies this component in saved definitions by this GUID, so it must stay
    /// fixed.
    /// </summary>
    public override Guid ComponentGuid => new Guid("beb3cb45-0112-45bb-a43b-ffbe4ead4275");
}

/// <summary>
/// JSON shape with keys "id" and "points"; JsonProperty fixes those keys regardless of the C#
/// property names.
/// </summary>
public class Placed
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("points")]
    public List<Coord2d> points { get; set; }
}

/// <summary>
/// Rotation is in degrees, and Position is measured inside the bin's clearance margin, so the
/// clearance and the sheet corner are added when placing. A SubId of 0 marks an undivided part.
/// </summary>
public class PartPosition
{
    public int PartId { get; set; }
    public int SubId { get; set; }

    public Coord2d Position { get; set; }
    public double Rotation { get; set; }
}

/// <summary>
/// JSON shape of a bin with lowercase keys "id", "height" and "width".
/// </summary>
public class NestedBin
{
    [JsonProperty("id")]
    public int id { get; set; }

    [JsonProperty("height")]
    public double height { get; set; }

    [JsonProperty("width")]
    public double width { get; set; }
}
