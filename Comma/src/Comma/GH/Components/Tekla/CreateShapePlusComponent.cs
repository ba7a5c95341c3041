using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;

using TeklaV3d = Tekla.Structures.Geometry3d.Vector;
using TeklaFbwn = Tekla.Structures.Geometry3d.FacetedBrepWithNormals;
using TeklaModel = Tekla.Structures.Model.Model;

namespace Comma.GH.Components.Tekla
{
  /// <summary>
  /// Creates/replaces a Tekla Structures catalog shape (ShapeItem, InsertUsingNormals) from an
  /// already-flat Rhino Brep, applying vertex-normal smoothing first. Neighbouring faces whose normals lie
  /// within a dihedral angle threshold (default 35 degrees) share an averaged per-vertex normal, so Tekla's
  /// renderer interpolates across their common corners instead of drawing a discrete facet edge.
  ///
  /// The input Brep is assumed to already be flat-facet sourced. Curvature-aware tessellation is not this
  /// component's concern; it only handles the shared-normal step on top of whatever panel geometry it is
  /// handed.
  ///
  /// Each item is oriented before export: it is moved so the start of its reference line lies at the
  /// origin and rotated so the line's direction runs along global X. When no line is connected (or the
  /// matched line is invalid or degenerate) a default line along global X is used. With fewer lines than
  /// breps, the last line applies to the remaining items.
  ///
  /// Shape naming:
  ///   - When at least as many names as breps are supplied, each brep takes its own name as-is.
  ///   - Otherwise each brep takes the name at its index (or the last one provided), falling back to the
  ///     last non-blank name, and gets an "_<index>" suffix unless there is only one brep.
  ///   - A blank (or null, or whitespace-only) result is auto-named _<key>_<index> instead, where the key
  ///     is generated once per component instance (so a re-solve updates the same auto-generated shapes in
  ///     place rather than orphaning a stale batch each time), e.g. _ab12cd34..._0, _ab12cd34..._1.
  ///   - A final pass suffixes any case-insensitive duplicate so every resolved name is unique.
  ///
  /// Mode: 0 = Keep (default) just makes the new shapes; 1 = Replace stale deletes any shape this
  /// component instance itself created on a previous solve whose name is no longer produced this run
  /// (e.g. you connect fewer breps than last time).
  ///
  /// Outputs:
  ///   Shape — the name(s) of the shapes created/replaced this run.
  ///   Log   — per-item diagnostics and any insert failure.
  ///
  /// No-ops cleanly (Log says why) when there is no connection to a running Tekla model.
  /// </summary>
  public class CreateShapePlusComponent : GH_Component
  {
    private const double DefaultSmoothingAngleDeg = 35.0;
    /// <summary>
    /// Only the direction of this line is used for alignment; its start sits at the origin.
    /// </summary>
    private static readonly Line DefaultLine = new Line(Point3d.Origin, new Point3d(1000, 0, 0)); // global X

    public CreateShapePlusComponent()
      : base(
        "Create Shape Plus",
        "ShapePlus",
        "Creates/replaces a Tekla catalog shape (ShapeItem, InsertUsingNormals) from an already-flat Brep, " +
        "with vertex-normal smoothing so chord-flattened curved surfaces still read as smooth in Tekla.",
        "Comma",
        "Tekla Shape")
    { }

    // ── per-item loop data extracted in its own local frame ─────────────────
    private class FaceLoopsGlobal
    {
      public Vector3d Normal;
      public List<int> Outer = new List<int>();
      public List<List<int>> Inner = new List<List<int>>();
    }

    // ── auto-naming ──────────────────────────────────────────────────────────
    // A per-instance random (URL-safe) key; one key per component instance so a re-solve of the
    // SAME instance re-uses the key and therefore updates the same auto-generated shapes in place
    // (rather than orphaning a fresh batch every time something upstream changes).
    private string _autoNameKey;

    // Names of the shapes this instance created on its previous solve.
    private readonly HashSet<string> _previousShapeNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    private string AutoNameKey
    {
      get
      {
        // Base64 of a 16-byte Guid is 24 characters ending in "==". Trimming gives 22, and '+' and
        // '/' are swapped so the key stays name-safe.
        if (string.IsNullOrEmpty(_autoNameKey))
          _autoNameKey = Convert.ToBase64String(Guid.NewGuid().ToByteArray())
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');
        return _autoNameKey;
      }
    }

    // "_<key>_<index>" — each connected object gets a unique, stable name even with no Names
    // input wired at all, e.g first: "_ab12cd34_0", second "_ab12cd34_1", ...
    private string AutoName(int index)
    {
      return $"_{AutoNameKey}_{index}";
    }

    /// <summary>
    /// Resolves the Names input (possibly empty/scalar/list) against a brep count:
    ///   - With at least as many names as breps, each name is used as-is for its item.
    ///   - Otherwise the name at the item's index (or the last one provided) applies, falling back to
    ///     the last non-blank name, suffixed with "_<index>" unless there is a single brep.
    ///   - A blank (null/empty/whitespace-only) result -> auto-gen _<key>_<index> instead.
    /// Then a final deterministic dedup pass guarantees no two resolved names collide.
    /// </summary>
    private List<string> ResolveNames(List<string> names, int count)
    {
      // Null names become empty and whitespace is trimmed, so blank entries all fall through to
      // auto-naming.
      var provided = (names ?? new List<string>()).Select(n => (n ?? string.Empty).Trim()).ToList();
      var resolved = new List<string>(count);
      // With at least as many names as breps, names are taken verbatim with no index suffix. Any
      // extra names are ignored.
      bool isListInput = provided.Count >= count;

      for (int i = 0; i < count; i++)
      {
        string candidate;
        if (isListInput)
        {
          candidate = provided[i];
          resolved.Add(string.IsNullOrEmpty(candidate) ? AutoName(i) : candidate);
          continue;
        }

        // fewer names than breps -> the name at this index (or the last one) applies
        candidate = provided.Count > 0 ? provided[Math.Min(i, provided.Count - 1)] : string.Empty;
        // fall back to whatever IS provided before auto-generating (e.g. an empty final slot)
        if (string.IsNullOrEmpty(candidate)) candidate = provided.LastOrDefault(n => !string.IsNullOrEmpty(n)) ?? string.Empty;
        if (string.IsNullOrEmpty(candidate)) resolved.Add(AutoName(i));
        else resolved.Add(count == 1 ? candidate : $"{candidate}_{i}");
      }

      // Deterministic final dedup: any name seen before gets a numeric suffix on a collision.
      var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      for (int i = 0; i < resolved.Count; i++)
      {
        string n = resolved[i];
        int k = 1;
        while (!seen.Add(n)) n = $"{resolved[i]}_{k++}";
        resolved[i] = n;
      }
      return resolved;
    }

    private Line PickLine(List<Line> lines, int i)
    {
      if (lines == null || lines.Count == 0) return DefaultLine;
      var line = lines[Math.Min(i, lines.Count - 1)];
      // A line shorter than 1e-6 has no usable direction for the rotation, so the default is used
      // instead.
      return line.IsValid && line.Length >= 1e-6 ? line : DefaultLine;
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
      pManager.AddBrepParameter("Geometry", "G", "Already-flat Breps to insert as Tekla catalog shapes.", GH_ParamAccess.list);
      pManager.AddLineParameter("Lines", "L", "Reference line, aligned to global X. Defaults to X-axis.", GH_ParamAccess.list);
      pManager[1].Optional = true;
      pManager.AddTextParameter("Names", "N", "Shape names. Blank/short entries are auto-generated/suffixed.", GH_ParamAccess.list);
      pManager[2].Optional = true;
      pManager.AddIntegerParameter("Mode", "M", "0 = Keep, 1 = Replace stale (deletes shapes no longer produced).", GH_ParamAccess.item, 0);
      pManager.AddNumberParameter("SmoothingAngleDeg", "A",
        "Vertex-normal smoothing angle threshold, in degrees. <= 0 uses the default (35).",
        GH_ParamAccess.item, DefaultSmoothingAngleDeg);
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
      pManager.AddTextParameter("Shape", "S", "Names of the shapes created/replaced.", GH_ParamAccess.list);
      pManager.AddTextParameter("Log", "Lg", "Per-item diagnostics.", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
      var breps = new List<Brep>();
      var lines = new List<Line>();
      var names = new List<string>();
      int mode = 0;
      double smoothingAngleDeg = DefaultSmoothingAngleDeg;

      // Returning here leaves the outputs unset, unlike the empty-list path below.
      if (!DA.GetDataList(0, breps)) return;
      DA.GetDataList(1, lines);
      DA.GetDataList(2, names);
      DA.GetData(3, ref mode);
      DA.GetData(4, ref smoothingAngleDeg);

      var log = new List<string>();
      var created = new List<string>();

      if (breps == null || breps.Count == 0)
      {
        log.Add("No geometry supplied.");
        DA.SetDataList(0, created); DA.SetDataList(1, log);
        return;
      }

      var teklaModel = new TeklaModel();
      // Without a live model connection nothing is inserted, and the previous-name set is left as
      // it was.
      if (!teklaModel.GetConnectionStatus())
      {
        log.Add("No connection to a running Tekla Structures model.");
        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "No connection to a running Tekla Structures model.");
        DA.SetDataList(0, created); DA.SetDataList(1, log);
        return;
      }

      // A zero or negative angle falls back to the default rather than disabling smoothing.
      double effectiveAngleDeg = smoothingAngleDeg > 0 ? smoothingAngleDeg : DefaultSmoothingAngleDeg;
      List<string> targetNames = ResolveNames(names, breps.Count);
      // Uses the same case-insensitive comparison as the previous-name set, so a case change alone
      // is not treated as stale.
      var newNameSet = new HashSet<string>(targetNames, StringComparer.OrdinalIgnoreCase);

      // ── Mode 1 (Replace stale) -> delete only THIS instance's previously-created shapes for
      //    names no longer produced this run. Never touches anything else in the catalog.
      if (mode == 1)
      {
        // ToList snapshots the stale names before any catalog deletion happens.
        foreach (var stale in _previousShapeNames.Where(n => !newNameSet.Contains(n)).ToList())
        {
          try
          {
            var existing = new global::Tekla.Structures.Catalogs.ShapeItem { Name = stale };
            // Select must succeed before Delete. A name that is already gone is skipped without a
            // log entry.
            if (existing.Select() && existing.Delete()) log.Add($"Deleted stale shape: {stale}");
          }
          catch (Exception ex) { log.Add($"Could not delete '{stale}': {ex.Message}"); }
        }
      }

      for (int idx = 0; idx < breps.Count; idx++)
      {
        string name = targetNames[idx];

        Brep brep = breps[idx];
        if (brep is null || !brep.IsValid) { log.Add($"[{idx}] Skipped: null or invalid Brep."); continue; }

        try
        {
          Brep global = brep.DuplicateBrep();
          Line line = PickLine(lines, idx);
          // The line start is moved to the origin first, so the rotation about the origin then
          // turns the line direction onto global X.
          Transform align = Transform.Translation(Vector3d.Zero - new Vector3d(line.From));
          Transform rotate = Transform.Rotation(line.To - line.From, Vector3d.XAxis, Point3d.Origin);
          // rotate * align applies align first. Reversing the product would rotate about the
          // origin before translating.
          global.Transform(rotate * align);

          ExtractBrepLoopsGlobal(global, out var globalVertices, out var globalFaces);
          if (globalFaces.Count == 0) { log.Add($"[{idx}] '{name}' skipped: no usable faces."); continue; }

          BuildFacetedBrepWithNormals(
            globalVertices, globalFaces, effectiveAngleDeg,
            out var teklaVertices, out var teklaVertexNormals, out var outerLoopsArray, out var innerLoopsArray);

          // The vertex and normal arrays are parallel: output vertex i uses normal i.
          var fbn = new TeklaFbwn(teklaVertices, outerLoopsArray, innerLoopsArray, teklaVertexNormals);

          // Same-name collision policy: REPLACE rather than duplicate. Remove any existing
          // ShapeItem with this name first, then insert fresh.
          var shape = new global::Tekla.Structures.Catalogs.ShapeItem { Name = name };
          bool existed = false;
          // A Select that throws is treated as "did not exist", so the insert is still attempted.
          try { existed = shape.Select(); } catch { existed = false; }
          if (existed)
          {
            try { shape.Delete(); } catch { /* If delete fails, insert may still throw a clearer error below. */ }
          }

          var createShape = new global::Tekla.Structures.Catalogs.ShapeItem
          {
            Name = name,
            ShapeFacetedBrep = fbn,
            UpAxis = global::Tekla.Structures.Catalogs.ShapeUpAxis.Z_Axis
          };

          if (createShape.InsertUsingNormals())
          {
            created.Add(name);
            log.Add($"[{idx}] {(existed ? "Replaced" : "Created")} '{name}' ({globalFaces.Count} faces, {teklaVertices.Length} verts, " +
                    $"smoothing {effectiveAngleDeg:0.#} deg).");
          }
          else log.Add($"[{idx}] InsertUsingNormals() returned false for '{name}'.");
        }
        catch (Exception ex) { log.Add($"[{idx}] '{name}' FAILED: {ex.Message}"); }
      }

      // Changes are committed once, after all inserts and deletes.
      try { teklaModel.CommitChanges(); }
      catch (Exception ex) { log.Add($"CommitChanges failed: {ex.Message}"); }

      // Only names that were actually inserted are remembered. A failed or skipped item is never
      // deleted later as stale.
      _previousShapeNames.Clear();
      foreach (var n in created) _previousShapeNames.Add(n);

      DA.SetDataList(0, created);
      DA.SetDataList(1, log);
    }

    // ── geometry extraction (faceted-brep loops, in the line-aligned frame) ──────

    /// <summary>
    /// Walks a Brep's faces and boundary loops, producing vertex arrays/index lists in Tekla's
    /// FacetedBrepWithNormals input shape. The input Brep is assumed already flat-facet sourced,
    /// so each face is a simple planar polygon (one outer loop, optional inner/hole loops).
    /// Outer/inner loops are re-ordered into a closed polygon once per loop; the per-vertex normals
    /// are computed afterwards, per shared vertex, once every face's faceNormal is known
    /// (see BuildSmoothedNormals).
    /// </summary>
    private void ExtractBrepLoopsGlobal(
      Brep brep,
      out Point3d[] vertices,
      out List<FaceLoopsGlobal> faces)
    {
      vertices = brep.DuplicateVertices();
      faces = new List<FaceLoopsGlobal>();

      for (int fIdx = 0; fIdx < brep.Faces.Count; fIdx++)
      {
        var face = brep.Faces[fIdx];
        var fLoops = new FaceLoopsGlobal();

        Rhino.Geometry.Interval uDomain = face.Domain(0);
        Rhino.Geometry.Interval vDomain = face.Domain(1);
        Vector3d faceNormal = face.NormalAt(uDomain.Mid, vDomain.Mid);
        // A reversed face has its surface normal pointing inward, so the stored face normal is
        // flipped to match the face's real outward side.
        if (face.OrientationIsReversed) faceNormal.Reverse();
        faceNormal.Unitize();
        fLoops.Normal = faceNormal;

        for (int lIdx = 0; lIdx < face.Loops.Count; lIdx++)
        {
          var loop = face.Loops[lIdx];
          if (loop.LoopType != BrepLoopType.Outer && loop.LoopType != BrepLoopType.Inner) continue;

          Curve loopCurve = loop.To3dCurve();
          if (loopCurve is null) continue;

          var sortedIndices = GetSortedLoopVertexIndices(loop, loopCurve, vertices);
          if (sortedIndices.Count < 3) continue;

          // The loop order comes from the curve parameter, so its winding can be either way. It is
          // flipped when its Newell normal points more than 90 degrees away from the face's outward
          // normal, so it winds the same way as the vertex normals.
          if (Vector3d.VectorAngle(CalculatePolygonNormal(sortedIndices, vertices), faceNormal) > Math.PI / 2)
            sortedIndices.Reverse();

          if (loop.LoopType == BrepLoopType.Outer)
          {
            // Only the first outer loop with at least 3 vertices is kept; any later outer loop is
            // ignored.
            if (fLoops.Outer.Count == 0) fLoops.Outer = sortedIndices;
          }
          else
          {
            // Inner loops get a second flip, so holes wind opposite to the outer loop of the same
            // face.
            sortedIndices.Reverse();
            fLoops.Inner.Add(sortedIndices);
          }
        }

        // Faces without a usable outer loop are dropped. The face ordinals used for normals and
        // for output loops count only the faces kept.
        if (fLoops.Outer.Count >= 3) faces.Add(fLoops);
      }
    }

    /// <summary>
    /// Returns the unique vertex indices belonging to a boundary loop, sorted along the
    /// loop's own 3D curve direction.
    /// </summary>
    private List<int> GetSortedLoopVertexIndices(BrepLoop loop, Curve loopCurve, Point3d[] allVertices)
    {
      // A HashSet makes each shared edge endpoint appear once, even though neighbouring trims both
      // report it.
      var uniqueIndices = new HashSet<int>();
      foreach (var trim in loop.Trims)
      {
        BrepEdge edge = trim.Edge;
        if (edge == null) continue;
        uniqueIndices.Add(edge.StartVertex.VertexIndex);
        uniqueIndices.Add(edge.EndVertex.VertexIndex);
      }

      var parameterPairs = new List<KeyValuePair<int, double>>();
      foreach (int idx in uniqueIndices)
      {
        Point3d pt = allVertices[idx];
        // Each vertex is placed by its closest parameter on the loop curve. Sorting by that
        // parameter yields the vertices in travel order along the loop.
        loopCurve.ClosestPoint(pt, out double t);
        parameterPairs.Add(new KeyValuePair<int, double>(idx, t));
      }

      parameterPairs.Sort((a, b) => a.Value.CompareTo(b.Value));
      return parameterPairs.Select(p => p.Key).ToList();
    }

    /// <summary>Newell-method polygon normal for a closed index loop.</summary>
    private Vector3d CalculatePolygonNormal(List<int> indices, Point3d[] vertices)
    {
      Vector3d polyNormal = Vector3d.Zero;
      for (int count = indices.Count, i = 0; i < count; i++)
      {
        Point3d v = vertices[indices[i]];
        // The modulo wraps the last vertex back to the first, closing the polygon for the Newell
        // sum.
        Point3d vNext = vertices[indices[(i + 1) % count]];
        polyNormal.X += (v.Y - vNext.Y) * (v.Z + vNext.Z);
        polyNormal.Y += (v.Z - vNext.Z) * (v.X + vNext.X);
        polyNormal.Z += (v.X - vNext.X) * (v.Y + vNext.Y);
      }
      polyNormal.Unitize();
      return polyNormal;
    }

    // ── smoothed-normal construction ─────────────────────────────────────────

    private static long PackKey(int vertexIndex, int faceOrdinal)
    {
      // Vertex index goes in the high 32 bits and face ordinal in the low 32. The cast to uint
      // stops a negative ordinal from sign-extending over the vertex bits. For example, vertex 3
      // on face 2 packs to 0x0000000300000002.
      return (((long)vertexIndex) << 32) | (uint)faceOrdinal;
    }

    /// <summary>
    /// Builds the (vertex, face) -> normal map for a flat-faceted brep. For each shared global
    /// vertex, the normal used at a given face is the average of the normals of the faces adjacent to
    /// it whose own faceNormal is within the configured smoothing angle; a vertex that is only
    /// adjacent to one face keeps exactly that face's own, unsmoothed normal.
    /// </summary>
    private Dictionary<long, Vector3d> BuildSmoothedNormals(
      List<FaceLoopsGlobal> faces,
      double smoothingAngleDeg)
    {
      // vertex index -> list of {faceOrdinal, faceNormal} for every face that touches it.
      var perVertexFaces = new Dictionary<int, Dictionary<int, Vector3d>>();

      // Registers every loop index under its face. Every index EmitLoop later looks up therefore
      // has a (vertex, face) entry.
      Action<int, IEnumerable<int>, Vector3d> addVertices = (faceOrdinal, loopIndices, normal) =>
      {
        foreach (int vi in loopIndices)
        {
          if (!perVertexFaces.TryGetValue(vi, out var fl))
            perVertexFaces[vi] = fl = new Dictionary<int, Vector3d>();
          // Keyed by face ordinal, so a vertex that appears in several loops of the same face is
          // counted once for that face.
          fl[faceOrdinal] = normal;
        }
      };

      for (int f = 0; f < faces.Count; f++)
      {
        addVertices(f, faces[f].Outer, faces[f].Normal);
        foreach (var inner in faces[f].Inner) addVertices(f, inner, faces[f].Normal);
      }

      var normalMap = new Dictionary<long, Vector3d>();
      // The threshold is computed in degrees and converted to radians once. An angle of 180 or
      // more gives a cosine of -1 or less, so every adjacent face is averaged.
      double cosThreshold = Math.Cos(smoothingAngleDeg * Math.PI / 180.0);

      foreach (var kvp in perVertexFaces)
      {
        int vi = kvp.Key;
        var adjacentFaces = kvp.Value;

        foreach (var entry in adjacentFaces)
        {
          int faceOrdinal = entry.Key;
          Vector3d myNormal = entry.Value;

          Vector3d accumulated = Vector3d.Zero;
          int contributing = 0;
          foreach (var other in adjacentFaces.Values)
          {
            // Both normals are unit length, so the dot product is the cosine of the angle between
            // them. With the 35 degree default, a face joins the average when the dot is at least
            // about 0.819. A face always matches itself (dot 1), so contributing is never zero
            // here.
            if (myNormal * other >= cosThreshold)
            {
              accumulated += other;
              contributing++;
            }
          }

          // The division does not change the direction, because Unitize follows. Only the set of
          // faces that passed the threshold matters, each weighted equally.
          Vector3d finalNormal = contributing > 0 ? accumulated / contributing : myNormal;
          finalNormal.Unitize();
          normalMap[PackKey(vi, faceOrdinal)] = finalNormal;
        }
      }

      return normalMap;
    }

    /// <summary>
    /// Serializes every corner of every face into flat vertex/normal arrays plus per-face
    /// index loops, ready for Tekla's FacetedBrepWithNormals.
    /// </summary>
    private void BuildFacetedBrepWithNormals(
      Point3d[] globalVertices,
      List<FaceLoopsGlobal> faces,
      double smoothingAngleDeg,
      out TeklaV3d[] teklaVertices,
      out TeklaV3d[] teklaNormals,
      out int[][] outerLoopsArray,
      out Dictionary<int, int[][]> innerLoopsArray)
    {
      var normalMap = BuildSmoothedNormals(faces, smoothingAngleDeg);

      var outVerts = new List<TeklaV3d>();
      var outNormals = new List<TeklaV3d>();
      // The outer loop array index equals the face ordinal. The inner-loop dictionary holds
      // entries only for faces that have holes.
      var outerLoops = new int[faces.Count][];
      var innerLoops = new Dictionary<int, int[][]>();

      for (int fIdx = 0; fIdx < faces.Count; fIdx++)
      {
        // Every corner is emitted as a fresh output vertex, even when vertices are shared between
        // faces. This lets each face carry its own normal at that corner. The vertex count
        // therefore equals the total length of all loops.
        outerLoops[fIdx] = EmitLoop(faces[fIdx].Outer, fIdx, globalVertices, normalMap, outVerts, outNormals);
        if (faces[fIdx].Inner.Count > 0)
        {
          innerLoops[fIdx] = faces[fIdx].Inner
            .Select(loop => EmitLoop(loop, fIdx, globalVertices, normalMap, outVerts, outNormals))
            .ToArray();
        }
      }

      teklaVertices = outVerts.ToArray();
      teklaNormals = outNormals.ToArray();
      outerLoopsArray = outerLoops;
      innerLoopsArray = innerLoops;
    }

    private int[] EmitLoop(
      List<int> globalIndices,
      int faceOrdinal,
      Point3d[] globalVertices,
      Dictionary<long, Vector3d> normalMap,
      List<TeklaV3d> outVerts,
      List<TeklaV3d> outNormals)
    {
      var emitted = new int[globalIndices.Count];
      for (int i = 0; i < globalIndices.Count; i++)
      {
        int vi = globalIndices[i];
        Point3d v = globalVertices[vi];
        // This lookup cannot miss, because BuildSmoothedNormals registered every (vertex, face)
        // pair from these same loops.
        Vector3d n = normalMap[PackKey(vi, faceOrdinal)];

        outVerts.Add(new TeklaV3d(v.X, v.Y, v.Z));
        outNormals.Add(new TeklaV3d(n.X, n.Y, n.Z));
        emitted[i] = outVerts.Count - 1;
      }
      return emitted;
    }

    public override Guid ComponentGuid => new Guid("009531FB-1EB8-4383-8DDF-F61464995356");

    public override GH_Exposure Exposure => GH_Exposure.primary;

    protected override Bitmap Icon => global::Comma.GH.Components.Properties.Resources.Comma_Tekla_CreateShapePlus;
  }
}
