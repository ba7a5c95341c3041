/*
 * Turns the objects selected in Rhino into Grasshopper parameters that reference them. Each
 * selected object is sorted into a kind, and objects of the same kind are gathered so that each
 * kind gets one parameter. Each parameter's persistent data holds one item per object, carrying
 * only that object's ID. The parameters are stacked down from the top-left corner of the visible
 * canvas, and then the document is solved again and the canvas is redrawn. Objects that can't be
 * sorted are dropped, and nothing happens without an active Rhino document, canvas and selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Comma.GH.ColorGroups.ColorGroups;

public static class AutoReferenceManager
{
    /// <summary>
    /// Extrusion is kept as its own kind, but Build puts it into the same Brep parameter as Brep.
    /// </summary>
    private enum ParamKind
    {
        Point, Line, Circle, Arc, Curve,
        Surface, Brep, Extrusion, Mesh, SubD
    }

    /// <summary>
    /// Margin is the offset from the visible region's top-left corner, and Gap is the vertical
    /// space left between stacked parameters.
    /// </summary>
    private const float Margin = 30f;
    private const float Gap = 10f;

    public static void Run()
    {
        RhinoDoc? rhinoDoc = RhinoDoc.ActiveDoc;
        GH_Document? document = Instances.ActiveCanvas?.Document;
        GH_Canvas? canvas = Instances.ActiveCanvas;
        if (rhinoDoc == null || document == null || canvas == null)
            return;

        // The two false arguments leave lights and grips out of the selection.
        List<RhinoObject> selected = rhinoDoc.Objects.GetSelectedObjects(false, false).ToList();
        if (selected.Count == 0)
            return;

        // Classify returns null for types it doesn't support, so this filter is what makes the
        // Kind! at the grouping step hold.
        List<(RhinoObject Obj, ParamKind? Kind)> classified = selected
            .Select(o => (Obj: o, Kind: Classify(o)))
            .Where(p => p.Kind.HasValue)
            .ToList();

        if (classified.Count == 0)
            return;

        // GroupBy keeps keys in the order of their first appearance, so a selection of mesh,
        // point, mesh gives a Mesh group of 2 and then a Point group of 1, stacked in that order.
        List<IGrouping<ParamKind, (RhinoObject Obj, ParamKind? Kind)>> groups = classified
            .GroupBy(p => p.Kind!.Value)
            .ToList();

        RectangleF region = canvas.Viewport.VisibleRegion;
        float x0 = region.Left + Margin;
        float y = region.Top + Margin;

        foreach (IGrouping<ParamKind, (RhinoObject Obj, ParamKind? Kind)> g in groups)
        {
            List<Guid> ids = g.Select(p => p.Obj.Id).ToList();
            IGH_Param? param = Build(g.Key, ids);
            if (param is null)
                continue;

            // Layout is first done with the pivot at the origin, to learn where the bounds sit
            // relative to the pivot.
            param.CreateAttributes();
            param.Attributes.Pivot = new PointF(0f, 0f);
            param.Attributes.PerformLayout();
            RectangleF bounds = param.Attributes.Bounds;
            // The pivot is moved so that the bounds' top-left corner lands on (x0, y): if Left was
            // -20 and x0 is 130, the pivot becomes 150. The second layout recomputes Bounds for
            // the new position.
            param.Attributes.Pivot = new PointF(x0 - bounds.Left, y - bounds.Top);
            param.Attributes.PerformLayout();

            document.AddObject(param, false, int.MaxValue);
            // The next parameter starts below this one's height plus Gap.
            y += param.Attributes.Bounds.Height + Gap;
        }

        // A new solution is run so the added parameters compute their data.
        document.NewSolution(false);
        canvas.Refresh();
    }

    /// <summary>
    /// Maps Rhino object types to kinds, and only curves are looked at more closely. Any other type
    /// returns null and is skipped.
    /// </summary>
    private static ParamKind? Classify(RhinoObject obj)
    {
        switch (obj.ObjectType)
        {
            case ObjectType.Point:      return ParamKind.Point;
            case ObjectType.Curve:      return ClassifyCurve(obj.Geometry as Curve);
            case ObjectType.Surface:    return ParamKind.Surface;
            case ObjectType.Brep:       return ParamKind.Brep;
            case ObjectType.Extrusion:  return ParamKind.Extrusion;
            case ObjectType.Mesh:       return ParamKind.Mesh;
            case ObjectType.SubD:       return ParamKind.SubD;
            default:                    return null;
        }
    }

    /// <summary>
    /// The order of the tests matters: a curve that forms a full circle is called Circle even if it
    /// is an ArcCurve. Null geometry and other curve classes, such as polylines, fall back to
    /// Curve.
    /// </summary>
    private static ParamKind ClassifyCurve(Curve? crv)
    {
        if (crv is null)                return ParamKind.Curve;
        if (crv.IsCircle())             return ParamKind.Circle;
        if (crv is ArcCurve)            return ParamKind.Arc;
        if (crv is LineCurve)           return ParamKind.Line;
        return ParamKind.Curve;
    }

    /// <summary>
    /// Each branch creates the matching parameter type and appends one item per ID, with only
    /// ReferenceID set. Extrusion shares the Brep branch.
    /// </summary>
    private static IGH_Param? Build(ParamKind kind, IList<Guid> ids)
    {
        // Every item goes on the single path {0}, so each parameter holds one flat list in
        // selection order.
        GH_Path root = new GH_Path(0);
        switch (kind)
        {
            case ParamKind.Point:
            {
                Param_Point p = new Param_Point();
                foreach (Guid id in ids)
                {
                    GH_Point gp = new GH_Point();
                    gp.ReferenceID = id;
                    p.PersistentData.Append(gp, root);
                }
                return p;
            }
            case ParamKind.Line:
            {
                Param_Line p = new Param_Line();
                foreach (Guid id in ids)
                {
                    GH_Line gl = new GH_Line();
                    gl.ReferenceID = id;
                    p.PersistentData.Append(gl, root);
                }
                return p;
            }
            case ParamKind.Circle:
            {
                Param_Circle p = new Param_Circle();
                foreach (Guid id in ids)
                {
                    GH_Circle gc = new GH_Circle();
                    gc.ReferenceID = id;
                    p.PersistentData.Append(gc, root);
                }
                return p;
            }
            case ParamKind.Arc:
            {
                Param_Arc p = new Param_Arc();
                foreach (Guid id in ids)
                {
                    GH_Arc ga = new GH_Arc();
                    ga.ReferenceID = id;
                    p.PersistentData.Append(ga, root);
                }
                return p;
            }
            case ParamKind.Curve:
            {
                Param_Curve p = new Param_Curve();
                foreach (Guid id in ids)
                {
                    GH_Curve gc = new GH_Curve();
                    gc.ReferenceID = id;
                    p.PersistentData.Append(gc, root);
                }
                return p;
            }
            case ParamKind.Surface:
            {
                Param_Surface p = new Param_Surface();
                foreach (Guid id in ids)
                {
                    GH_Surface gs = new GH_Surface();
                    gs.ReferenceID = id;
                    p.PersistentData.Append(gs, root);
                }
                return p;
            }
            case ParamKind.Brep:
            case ParamKind.Extrusion:
            {
                Param_Brep p = new Param_Brep();
                foreach (Guid id in ids)
                {
                    GH_Brep gb = new GH_Brep();
                    gb.ReferenceID = id;
                    p.PersistentData.Append(gb, root);
                }
                return p;
            }
            case ParamKind.Mesh:
            {
                Param_Mesh p = new Param_Mesh();
                foreach (Guid id in ids)
                {
                    GH_Mesh gm = new GH_Mesh();
                    gm.ReferenceID = id;
                    p.PersistentData.Append(gm, root);
                }
                return p;
            }
            case ParamKind.SubD:
            {
                Param_SubD p = new Param_SubD();
                foreach (Guid id in ids)
                {
                    GH_SubD gs = new GH_SubD();
                    gs.ReferenceID = id;
                    p.PersistentData.Append(gs, root);
                }
                return p;
            }
            default:
                return null;
        }
    }
}
