/*
 * Converts a JSON export payload into an IFC STEP file with the Xbim toolkit. TryWrite
 * deserializes the payload, replaces missing collections with empty ones, and picks IFC4 or
 * IFC4x3. It then opens one Esent-backed IfcStore and one transaction. Inside it, it builds units,
 * the geometric contexts and an optional map conversion, then turns each mesh item and each
 * instance of a shared definition into a placed product with properties, material and colour.
 * Site, building and storey containers are created lazily from each object's layer path and held
 * in dictionaries keyed by the joined path segments. Because of that, they are linked to the
 * project and to their contents only after every object exists. The transaction is committed
 * before the model is saved, and any exception in that stage is logged and makes the call return
 * false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xbim.Common;
using Xbim.Common.Step21;
using Xbim.Ifc;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.MaterialResource;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.PresentationAppearanceResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.PropertyResource;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.SharedBldgElements;
using Xbim.Ifc4.StructuralElementsDomain;
using Xbim.Ifc4.TopologyResource;
using Xbim.IO;

namespace Comma.Rh.IfcBridge
{
    /// <summary>
    /// Builds a .ifc file with Xbim from IFC exporter JSON.
    /// </summary>
    public sealed class XbimIfcJsonExportWriter
    {
        /// <summary>
        /// Returns true only when the file was written. Every failure path sends a message to log
        /// when log is not null, and log may be null throughout. Objects that cannot be built do
        /// not stop the export: they are counted as failed and reported after the commit.
        /// </summary>
        public bool TryWrite(string json, string outputPath, Action<string> log)
        {
            // Blank or whitespace-only input is rejected before any parsing, so the deserializer
            // never sees an empty string.
            if (string.IsNullOrWhiteSpace(json) || string.IsNullOrWhiteSpace(outputPath))
            {
                if (log != null) log("[Xbim] Invalid json or output path.");
                return false;
            }

            IfcExportJsonRoot data;
            try
            {
                // A malformed payload throws here and is turned into a logged false return rather
                // than an exception for the caller.
                data = JsonConvert.DeserializeObject<IfcExportJsonRoot>(json);
            }
            catch (Exception ex)
            {
                if (log != null) log("[Xbim] JSON parse error: " + ex.Message);
                return false;
            }

            // A literal JSON "null" deserializes without error but gives a null root, so it needs
            // its own check.
            if (data == null)
            {
                if (log != null) log("[Xbim] JSON deserialized to null.");
                return false;
            }
            // Every collection the rest of the method iterates or looks up in is replaced with an
            // empty one when missing. Later code can then use them without null checks. The two
            // string maps match keys case-insensitively.
            if (data.DocUserStrings == null)
                data.DocUserStrings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (data.Items == null) data.Items = new List<IfcExportJsonItem>();
            if (data.Definitions == null) data.Definitions = new Dictionary<string, IfcExportJsonDefinition>();
            if (data.Instances == null) data.Instances = new List<IfcExportJsonInstance>();
            if (data.PropertyTypes == null)
                data.PropertyTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // A missing Schema means IFC4. The match is a substring test on the upper-cased text,
            // so "ifc4x3_add2" becomes "IFC4X3_ADD2", contains "4X3" and selects Ifc4x3, while
            // "IFC4" matches none of the three patterns and stays Ifc4.
            string schemaUp = (data.Schema ?? "IFC4").ToUpperInvariant();
            bool wantIfc4x3 = schemaUp.Contains("4X3") || schemaUp.Contains("4.3") || schemaUp.Contains("43");
            XbimSchemaVersion schema = wantIfc4x3 ? XbimSchemaVersion.Ifc4x3 : XbimSchemaVersion.Ifc4;
            // The 2x3 check runs after the schema choice but before any store is created, so a 2x3
            // request returns false with nothing opened.
            if (schemaUp.Contains("2X3") || schemaUp == "IFC2X3")
            {
                if (log != null) log("[Xbim] IFC2x3 export is not supported by this writer — use IfcOpenShell.");
                return false;
            }

            // Application fields fall back to fixed defaults when the payload leaves them out. The
            // editor name is always fixed.
            XbimEditorCredentials creds = new XbimEditorCredentials
            {
                ApplicationDevelopersName = data.ApplicationOrganization ?? "ExampleOrg",
                ApplicationFullName = data.ApplicationFullName ?? "uIfcExport",
                ApplicationVersion = data.ApplicationVersion ?? "26.0.2",
                EditorsFamilyName = "RhinoUser",
                EditorsGivenName = ""
            };

            try
            {
                // The store is a temporary Esent database. It is disposed at the end of the using
                // block, after SaveAs has written the STEP file to outputPath.
                using (IfcStore model = IfcStore.Create(creds, schema, XbimStoreType.EsentDatabase))
                {
                    // All entities are created inside this single transaction. If an exception is
                    // thrown before Commit, the transaction is disposed uncommitted and control
                    // goes to the outer catch.
                    using (ITransaction txn = model.BeginTransaction("IfcJsonExport"))
                    {
                        // ---------------------------------------------------------
                        // Units & Context
                        // ---------------------------------------------------------
                        IfcSIUnit siL = model.Instances.New<IfcSIUnit>(u =>
                        {
                            u.UnitType = IfcUnitEnum.LENGTHUNIT; u.Name = IfcSIUnitName.METRE;
                        });
                        IfcSIUnit siA = model.Instances.New<IfcSIUnit>(u =>
                        {
                            u.UnitType = IfcUnitEnum.AREAUNIT; u.Name = IfcSIUnitName.SQUARE_METRE;
                        });
                        IfcSIUnit siV = model.Instances.New<IfcSIUnit>(u =>
                        {
                            u.UnitType = IfcUnitEnum.VOLUMEUNIT; u.Name = IfcSIUnitName.CUBIC_METRE;
                        });
                        IfcSIUnit siP = model.Instances.New<IfcSIUnit>(u =>
                        {
                            u.UnitType = IfcUnitEnum.PLANEANGLEUNIT; u.Name = IfcSIUnitName.RADIAN;
                        });

                        // This single assignment is attached to the project below as
                        // UnitsInContext.
                        IfcUnitAssignment unitAssign = model.Instances.New<IfcUnitAssignment>(ua =>
                        {
                            ua.Units.Add(siL);
                            ua.Units.Add(siA);
                            ua.Units.Add(siV);
                            ua.Units.Add(siP);
                        });

                        // Both lookups may leave their variable null. A missing name triggers the
                        // layer-path search below, and a null description is stored as is.
                        data.DocUserStrings.TryGetValue("IFC.ProjectName", out string projName);
                        data.DocUserStrings.TryGetValue("IFC.ProjectDescription", out string projDesc);

                        // The main 3D model context has its world coordinate system at the origin.
                        // It is the parent of the Body sub-context and the source CRS of the
                        // optional map conversion.
                        IfcGeometricRepresentationContext ctx = model.Instances.New<IfcGeometricRepresentationContext>(c =>
                        {
                            c.ContextType = "Model";
                            c.CoordinateSpaceDimension = 3;
                            c.Precision = 1e-12;
                            c.WorldCoordinateSystem = model.Instances.New<IfcAxis2Placement3D>(wcs => { wcs.Location = XbimPt(model, 0, 0, 0); });
                        });
                        // The map conversion is added only when the document strings carry
                        // IFC.MapConversion.Eastings. Errors inside it are logged and do not stop
                        // the export.
                        TryAddMapConversion(model, ctx, data.DocUserStrings, log);

                        // Every body representation in the file, whether mesh, surface model or
                        // mapped item, is placed in this Body sub-context.
                        IfcGeometricRepresentationSubContext subCtx = model.Instances.New<IfcGeometricRepresentationSubContext>(sc =>
                        {
                            sc.ContextIdentifier = "Body";
                            sc.ContextType = "Model";
                            sc.ParentContext = ctx;
                            sc.TargetView = IfcGeometricProjectionEnum.MODEL_VIEW;
                        });

                        string projectName = projName;
                        bool nameFromLayer = false;
                        // A missing name, or the literal RhinoProject, is replaced by the first
                        // project segment of a layer path that is not "Default". Items are
                        // searched first, then instances. For example, an item on
                        // "Tower::SiteA::B1::L02" gives the project name "Tower".
                        if (string.IsNullOrWhiteSpace(projectName) ||
                            projectName.Equals("RhinoProject", StringComparison.OrdinalIgnoreCase))
                        {
                            foreach (IfcExportJsonItem it in data.Items)
                            {
                                // A null item is tolerated here because ParseLayerSpatial turns a
                                // null path into all-"Default" segments, and those are skipped.
                                string seg0 = ParseLayerSpatial(it?.LayerPath).Project;
                                if (!string.IsNullOrWhiteSpace(seg0) &&
                                    !seg0.Equals("Default", StringComparison.OrdinalIgnoreCase))
                                {
                                    projectName = seg0;
                                    nameFromLayer = true;
                                    break;
                                }
                            }
                            if (!nameFromLayer)
                            {
                                foreach (IfcExportJsonInstance ins in data.Instances)
                                {
                                    string seg0 = ParseLayerSpatial(ins?.LayerPath).Project;
                                    if (!string.IsNullOrWhiteSpace(seg0) &&
                                        !seg0.Equals("Default", StringComparison.OrdinalIgnoreCase))
                                    {
                                        projectName = seg0;
                                        nameFromLayer = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // The final fallback applies when no document string and no layer path
                        // supplied a usable name.
                        if (string.IsNullOrWhiteSpace(projectName)) projectName = "Rhino Export";

                        // Only one IfcProject is created. Sites from every layer-path project
                        // segment are aggregated under it, and the segment only keeps their keys
                        // apart.
                        IfcProject project = model.Instances.New<IfcProject>(p =>
                        {
                            p.Name = projectName;
                            p.Description = projDesc;
                            p.UnitsInContext = unitAssign;
                            p.RepresentationContexts.Add(ctx);
                        });

                        // --- Optional world anchor ---
                        Dictionary<string, IfcSite> sites = new Dictionary<string, IfcSite>(StringComparer.Ordinal);
                        // This maps each site key to that site's placement, so that elements can
                        // be nested under it when a world anchor is present.
                        Dictionary<string, IfcObjectPlacement> sitePlacements =
                            new Dictionary<string, IfcObjectPlacement>(StringComparer.Ordinal);
                        // The anchor is used only when it has at least three values. Only the
                        // first three are read, as metres in x, y and z.
                        bool hasWorldAnchor = data.WorldAnchorMeters != null && data.WorldAnchorMeters.Count >= 3;
                        double ax = 0, ay = 0, az = 0;
                        if (hasWorldAnchor)
                        {
                            ax = data.WorldAnchorMeters[0];
                            ay = data.WorldAnchorMeters[1];
                            az = data.WorldAnchorMeters[2];
                        }

                        // This returns the site for a project/site pair, creating it on first use.
                        // With an anchor, the site is placed at the anchor point; otherwise it is
                        // placed at the origin. Later calls with the same pair return the same
                        // entity.
                        Func<string, string, IfcSite> getOrCreateSite = (proj, siteNm) =>
                        {
                            string siteKey = SpatialKeySite(proj, siteNm);
                            if (sites.TryGetValue(siteKey, out IfcSite existingSite)) return existingSite;

                            IfcSite site = model.Instances.New<IfcSite>(si =>
                            {
                                si.Name = siteNm;
                                si.ObjectPlacement = hasWorldAnchor
                                    ? XbimLocalPlacement(model, ax, ay, az)
                                    : XbimLocalPlacement(model, 0, 0, 0);
                                si.CompositionType = IfcElementCompositionEnum.ELEMENT;
                            });
                            sites[siteKey] = site;
                            sitePlacements[siteKey] = site.ObjectPlacement;
                            return site;
                        };

                        // Bridge entities exist only in the IFC4x3 schema, so the bridge hierarchy
                        // is used only when both the flag and a 4x3 schema are present. Otherwise
                        // buildings and storeys are used.
                        bool useBridgeSpatial = data.UseBridge && wantIfc4x3;
                        if (data.UseBridge && !wantIfc4x3 && log != null)
                            log("[Xbim] UseBridge ignored (requires IFC4x3 schema) — using IfcBuilding.");

                        // The values are typed as the interface so that the dictionary can hold
                        // either an IfcBuilding or an IFC4x3 IfcBridge.
                        Dictionary<string, IIfcObjectDefinition> buildings =
                            new Dictionary<string, IIfcObjectDefinition>(StringComparer.Ordinal);

                        // This returns the building or bridge for a project/site/building triple,
                        // creating it on first use. It calls getOrCreateSite first, so a building
                        // is never registered without its site. New buildings and bridges are
                        // placed at the origin.
                        Func<string, string, string, IIfcObjectDefinition> getOrCreateBuilding =
                            (proj, siteNm, bldgNm) =>
                            {
                                string bldKey = SpatialKeyBuilding(proj, siteNm, bldgNm);
                                if (buildings.TryGetValue(bldKey, out IIfcObjectDefinition existing))
                                    return existing;

                                // The return value is discarded because only the side effect of
                                // registering the site is needed.
                                getOrCreateSite(proj, siteNm);

                                IIfcObjectDefinition bld;
                                if (useBridgeSpatial)
                                {
                                    // In bridge mode, the IFC4x3 entity and the IFC4x3 placement
                                    // helper are used in place of the IFC4 building types.
                                    bld = model.Instances.New<Xbim.Ifc4x3.ProductExtension.IfcBridge>(b =>
                                    {
                                        b.Name = bldgNm;
                                        b.ObjectPlacement = XbimLocalPlacement4x3(model, 0, 0, 0);
                                        b.CompositionType =
                                            Xbim.Ifc4x3.ProductExtension.IfcElementCompositionEnum.ELEMENT;
                                    });
                                }
                                else
                                {
                                    bld = model.Instances.New<IfcBuilding>(b =>
                                    {
                                        b.Name = bldgNm;
                                        b.ObjectPlacement = XbimLocalPlacement(model, 0, 0, 0);
                                        b.CompositionType = IfcElementCompositionEnum.ELEMENT;
                                    });
                                }
                                buildings[bldKey] = bld;
                                return bld;
                            };

                        // Example: an item whose z values are 1.5, 0.2 and 3.0, with
                        // PlacementOrigin z of 10 and no anchor, gives 10 + 0.2 = 10.2. With an
                        // anchor at az = 100, the same item gives 110.2.
                        Func<string, string, IfcExportJsonItem, double> resolveStoreyElevation = (bldgNm, stName, elevFromItem) =>
                        {
                            // The elevation is looked up in a fixed order. First comes the
                            // building-specific key "IFC.Storey.<building>.<storey>.Elevation",
                            // then the global "IFC.Storey.<storey>.Elevation", then the lowest
                            // mesh Z of the item that first creates the storey (the origin Z of an
                            // instance, which has no vertices of its own), and finally 0.0.
                            // Values that fail to parse invariantly fall through to the next
                            // source.
                            if (data.DocUserStrings.TryGetValue("IFC.Storey." + bldgNm + "." + stName + ".Elevation", out string ev) &&
                                double.TryParse(ev, NumberStyles.Float, CultureInfo.InvariantCulture, out double cfgExact))
                                return cfgExact;
                            // A building-specific key that is present but fails to parse falls
                            // through to this global key.
                            if (data.DocUserStrings.TryGetValue("IFC.Storey." + stName + ".Elevation", out string globalEvStr) &&
                                double.TryParse(globalEvStr, NumberStyles.Float, CultureInfo.InvariantCulture, out double cfg))
                                return cfg;
                            // Fewer than three values cannot hold even one z coordinate, so such
                            // vertex lists skip to the origin-only and zero cases.
                            if (elevFromItem?.Verts != null && elevFromItem.Verts.Count >= 3)
                            {
                                double minZ = double.PositiveInfinity;
                                // Starting at index 2 and stepping by 3 visits only the z value of
                                // each x,y,z triple.
                                for (int vi = 2; vi < elevFromItem.Verts.Count; vi += 3)
                                {
                                    double z = elevFromItem.Verts[vi];
                                    if (z < minZ) minZ = z;
                                }
                                // The lowest vertex is relative to the item's placement origin, so
                                // the origin z, and the anchor z when present, are added to get an
                                // absolute level.
                                if (minZ < double.PositiveInfinity && elevFromItem.PlacementOrigin != null &&
                                    elevFromItem.PlacementOrigin.Count >= 3)
                                {
                                    return hasWorldAnchor
                                        ? (az + elevFromItem.PlacementOrigin[2] + minZ)
                                        : (elevFromItem.PlacementOrigin[2] + minZ);
                                }
                                // When there is no usable origin, the lowest z is taken as already
                                // absolute, and no anchor offset is added.
                                if (minZ < double.PositiveInfinity) return minZ;
                            }
                            if (elevFromItem?.Verts == null && elevFromItem?.PlacementOrigin != null && elevFromItem.PlacementOrigin.Count >= 3)
                                return hasWorldAnchor ? (az + elevFromItem.PlacementOrigin[2]) : elevFromItem.PlacementOrigin[2];
                            return 0.0;
                        };

                        // The values are typed as object because a storey may be an
                        // IfcBuildingStorey or an IFC4x3 IfcBridgePart. Keys hold all four path
                        // segments, so equal storey names under different buildings stay distinct.
                        Dictionary<string, object> storeys = new Dictionary<string, object>(StringComparer.Ordinal);
                        // Each storey key maps to the products to be contained in that storey. An
                        // entry is created together with its storey, so byStorey[key] lookups
                        // after getOrCreateStorey always find a list.
                        Dictionary<string, List<IIfcProduct>> byStorey = new Dictionary<string, List<IIfcProduct>>(StringComparer.Ordinal);

                        // This returns the storey for a full layer path and creates the whole
                        // chain above it on first use. Its elevation is resolved from elevSource
                        // only at that moment, so later objects on the same storey do not change
                        // it.
                        Func<string, string, string, string, IfcExportJsonItem, object> getOrCreateStorey =
                            (proj, siteNm, bldgNm, stName, elevSource) =>
                            {
                                string stKey = SpatialKeyStorey(proj, siteNm, bldgNm, stName);
                                if (storeys.TryGetValue(stKey, out object existing))
                                    return existing;

                                getOrCreateBuilding(proj, siteNm, bldgNm);

                                // The elevation is computed in both modes, but only the
                                // IfcBuildingStorey branch stores it.
                                double elev = resolveStoreyElevation(bldgNm, stName, elevSource);

                                object st;
                                if (useBridgeSpatial)
                                {
                                    st = model.Instances.New<Xbim.Ifc4x3.ProductExtension.IfcBridgePart>(s =>
                                    {
                                        s.Name = stName;
                                        s.ObjectPlacement = XbimLocalPlacement4x3(model, 0, 0, 0);
                                        s.CompositionType =
                                            Xbim.Ifc4x3.ProductExtension.IfcElementCompositionEnum.ELEMENT;
                                    });
                                }
                                else
                                {
                                    st = model.Instances.New<IfcBuildingStorey>(s =>
                                    {
                                        s.Name = stName;
                                        s.Elevation = elev;
                                        s.ObjectPlacement = XbimLocalPlacement(model, 0, 0, 0);
                                        s.CompositionType = IfcElementCompositionEnum.ELEMENT;
                                    });
                                }
                                // The storey and its empty product list are registered together.
                                // The item and instance loops rely on both existing after this
                                // call.
                                storeys[stKey] = st;
                                byStorey[stKey] = new List<IIfcProduct>();
                                return st;
                            };

                        // Aggregate Project → Sites → Buildings → Storeys
                        Action createSpatialHierarchy = () =>
                        {
                            // With no objects exported there are no sites, and no aggregation
                            // entities are written.
                            if (sites.Count == 0) return;

                            // Project → Sites
                            model.Instances.New<IfcRelAggregates>(r =>
                            {
                                r.RelatingObject = project;
                                foreach (IfcSite si in sites.Values)
                                    r.RelatedObjects.Add(si);
                            });

                            foreach (KeyValuePair<string, IfcSite> skv in sites)
                            {
                                // Children are found by splitting the composite keys on the
                                // separator character and comparing their leading segments with
                                // the parent's.
                                string[] sp = skv.Key.Split('\x1F');
                                if (sp.Length < 2) continue;
                                string proj = sp[0];
                                string siteNm = sp[1];

                                List<IIfcObjectDefinition> bChildren = new List<IIfcObjectDefinition>();
                                foreach (string bldKey in buildings.Keys)
                                {
                                    string[] bp = bldKey.Split('\x1F');
                                    if (bp.Length < 3 || bp[0] != proj || bp[1] != siteNm) continue;
                                    bChildren.Add(buildings[bldKey]);
                                }
                                // A parent with no children gets no relationship, which avoids an
                                // aggregation with an empty child list.
                                if (bChildren.Count == 0) continue;

                                IfcSite siteInst = skv.Value;
                                model.Instances.New<IfcRelAggregates>(r =>
                                {
                                    r.RelatingObject = siteInst;
                                    foreach (IIfcObjectDefinition obj in bChildren)
                                        r.RelatedObjects.Add((IfcObjectDefinition)obj);
                                });
                            }

                            foreach (KeyValuePair<string, IIfcObjectDefinition> bkv in buildings)
                            {
                                string[] bp = bkv.Key.Split('\x1F');
                                if (bp.Length < 3) continue;
                                string proj = bp[0];
                                string siteNm = bp[1];
                                string bNm = bp[2];

                                List<IIfcObjectDefinition> stChildren = new List<IIfcObjectDefinition>();
                                foreach (string storeyKey in storeys.Keys)
                                {
                                    string[] sp = storeyKey.Split('\x1F');
                                    if (sp.Length < 4 || sp[0] != proj || sp[1] != siteNm || sp[2] != bNm) continue;
                                    // Storeys are held as object, so only values that are object
                                    // definitions are collected as children.
                                    if (storeys[storeyKey] is IIfcObjectDefinition sd) stChildren.Add(sd);
                                }
                                if (stChildren.Count == 0) continue;

                                IIfcObjectDefinition bldInst = bkv.Value;
                                model.Instances.New<IfcRelAggregates>(r =>
                                {
                                    r.RelatingObject = (IfcObjectDefinition)bldInst;
                                    foreach (IIfcObjectDefinition st in stChildren)
                                        r.RelatedObjects.Add((IfcObjectDefinition)st);
                                });
                            }
                        };

                        // An object is counted once, as either exported or failed. Definitions
                        // that cannot be built are skipped without being counted, and their
                        // instances are counted as failed in their own loop.
                        int exported = 0, failed = 0;

                        // Materials are shared by name, ignoring case, so "Steel" and "steel" use
                        // one IfcMaterial named after whichever was seen first.
                        Dictionary<string, IfcMaterial> matCache = new Dictionary<string, IfcMaterial>(StringComparer.OrdinalIgnoreCase);
                        // Surface styles are shared by exact colour, so objects with the same RGB
                        // reuse one IfcSurfaceStyle.
                        Dictionary<string, IfcSurfaceStyle> styleCache = new Dictionary<string, IfcSurfaceStyle>(StringComparer.Ordinal);
                        // This flag chooses the geometry form for items and definitions alike.
                        // True gives an IfcTriangulatedFaceSet over a point list, and false gives
                        // a surface model of triangular faces.
                        bool useIfc4Points = data.UseIfc4PointListTessellation;

                        // ---------------------------------------------------------
                        // Instance Items
                        // ---------------------------------------------------------
                        foreach (IfcExportJsonItem item in data.Items)
                        {
                            // Nine coordinates and three indices are the minimum for one triangle.
                            // Anything smaller is counted as failed without touching the model.
                            if (item?.Verts == null || item.Faces == null || item.Verts.Count < 9 || item.Faces.Count < 3)
                            {
                                failed++;
                                continue;
                            }

                            IfcShapeRepresentation shape;
                            if (useIfc4Points)
                            {
                                IfcTriangulatedFaceSet mesh = XbimTriangulatedFaceSet(model, item.Verts, item.Faces);
                                // A null mesh means that no triangle had all its indices within
                                // range.
                                if (mesh == null) { failed++; continue; }
                                shape = XbimBodyShape(model, subCtx, mesh);
                            }
                            else
                            {
                                IfcShellBasedSurfaceModel sbsm = XbimShellMeshFromTriangles(model, item.Verts, item.Faces);
                                if (sbsm == null) { failed++; continue; }
                                shape = XbimBodyShapeSurface(model, subCtx, sbsm);
                            }

                            (string proj, string siteNm, string bldgNm, string storeyNm) = ParseLayerSpatial(item.LayerPath);
                            getOrCreateStorey(proj, siteNm, bldgNm, storeyNm, item);
                            string stKey = SpatialKeyStorey(proj, siteNm, bldgNm, storeyNm);
                            string siteKey = SpatialKeySite(proj, siteNm);
                            // Elements nest under the site placement only when a world anchor
                            // exists. Otherwise their placement is absolute, with no parent.
                            IfcObjectPlacement placementParent =
                                (hasWorldAnchor && sitePlacements.TryGetValue(siteKey, out IfcObjectPlacement sp))
                                    ? sp
                                    : null;
                            // The item's PlacementOrigin becomes the element location, so its
                            // vertices are read relative to that point.
                            IfcProduct elMain = XbimCreateElement(model, item.Type, item.Name, shape, item.PlacementOrigin, placementParent);
                            if (elMain == null) { failed++; continue; }
                            byStorey[stKey].Add(elMain);

                            XbimAddProperties(model, elMain, item.Properties, data.PropertyTypes);
                            XbimAddMaterialAndColor(model, elMain, shape, item.MaterialName, item.Color, matCache, styleCache);
                            exported++;
                        }

                        // ---------------------------------------------------------
                        // Instance Data (Definitions)
                        // ---------------------------------------------------------
                        Dictionary<string, IfcRepresentationMap> defMaps = new Dictionary<string, IfcRepresentationMap>(StringComparer.OrdinalIgnoreCase);
                        // Each definition's geometry is built once and turned into a
                        // representation map that instances share. Definitions with missing
                        // geometry, or no valid triangle, get no map.
                        foreach (KeyValuePair<string, IfcExportJsonDefinition> kv in data.Definitions)
                        {
                            IfcExportJsonDefinition def = kv.Value;
                            if (def?.Verts == null || def.Faces == null) continue;

                            IfcShapeRepresentation defShape;
                            if (useIfc4Points)
                            {
                                IfcTriangulatedFaceSet defMesh = XbimTriangulatedFaceSet(model, def.Verts, def.Faces);
                                if (defMesh == null) continue;
                                defShape = XbimBodyShape(model, subCtx, defMesh);
                            }
                            else
                            {
                                IfcShellBasedSurfaceModel defSbsm = XbimShellMeshFromTriangles(model, def.Verts, def.Faces);
                                if (defSbsm == null) continue;
                                defShape = XbimBodyShapeSurface(model, subCtx, defSbsm);
                            }

                            // The map origin is the world origin, so each instance's full position
                            // comes from its own transform.
                            defMaps[kv.Key] = model.Instances.New<IfcRepresentationMap>(rm =>
                            {
                                rm.MappingOrigin = model.Instances.New<IfcAxis2Placement3D>(origin => { origin.Location = XbimPt(model, 0, 0, 0); });
                                rm.MappedRepresentation = defShape;
                            });
                        }

                        // Each instance becomes its own product, whose body is an IfcMappedItem
                        // pointing at the shared definition map.
                        foreach (IfcExportJsonInstance instData in data.Instances)
                        {
                            // A missing definition id, or an id whose definition was skipped
                            // above, counts the instance as failed. Ids are matched ignoring case.
                            if (instData == null || string.IsNullOrEmpty(instData.DefId) || !defMaps.TryGetValue(instData.DefId, out IfcRepresentationMap repMap))
                            {
                                failed++;
                                continue;
                            }

                            // A missing or short transform is padded toward a 4×4 identity. Index
                            // positions divisible by 5 (0, 5, 10, 15) get 1, and all others get 0.
                            // An empty list becomes the identity. A 12-value list gets 0, 0, 0, 1
                            // appended. A supplied list is padded in place.
                            List<double> t = instData.Transform ?? new List<double>();
                            while (t.Count < 16) t.Add(t.Count % 5 == 0 ? 1.0 : 0.0);

                            IfcMappedItem mappedItem = model.Instances.New<IfcMappedItem>(mi =>
                            {
                                mi.MappingSource = repMap;
                                mi.MappingTarget = model.Instances.New<IfcCartesianTransformationOperator3D>(op =>
                                {
                                    // The matrix is read row-major. Each column becomes an axis,
                                    // and t[3], t[7] and t[11] are the translation. For example, a
                                    // pure move by (5, 2, 0) gives Axis1 (1,0,0), Axis2 (0,1,0),
                                    // Axis3 (0,0,1) and LocalOrigin (5,2,0). IFC reads the axes as
                                    // directions only, so the scale is the length of the first
                                    // column: a uniform scale by 2 gives Scale 2.
                                    op.Axis1 = XbimDir(model, t[0], t[4], t[8]);
                                    // Each axis is built from a column of the matrix, so a
                                    // rotation in the upper-left 3×3 carries over to the mapped
                                    // item's orientation.
                                    op.Axis2 = XbimDir(model, t[1], t[5], t[9]);
                                    op.Axis3 = XbimDir(model, t[2], t[6], t[10]);
                                    op.LocalOrigin = XbimPt(model, t[3], t[7], t[11]);
                                    op.Scale = Math.Sqrt(t[0] * t[0] + t[4] * t[4] + t[8] * t[8]);
                                });
                            });

                            // Each instance gets its own MappedRepresentation in the Body
                            // sub-context, wrapping just its mapped item.
                            IfcShapeRepresentation shape = model.Instances.New<IfcShapeRepresentation>(sr =>
                            {
                                sr.ContextOfItems = subCtx;
                                sr.RepresentationIdentifier = "Body";
                                sr.RepresentationType = "MappedRepresentation";
                                sr.Items.Add(mappedItem);
                            });

                            (string proj, string siteNm, string bldgNm, string storeyNm) = ParseLayerSpatial(instData.LayerPath);
                            // A temporary item carrying only the translation is the elevation
                            // source. With no vertices, resolveStoreyElevation takes the
                            // origin-only branch for it.
                            IfcExportJsonItem elevSource = new IfcExportJsonItem
                            {
                                PlacementOrigin = new List<double> { t[3], t[7], t[11] }
                            };
                            getOrCreateStorey(proj, siteNm, bldgNm, storeyNm, elevSource);
                            string stKey = SpatialKeyStorey(proj, siteNm, bldgNm, storeyNm);
                            string siteKey = SpatialKeySite(proj, siteNm);
                            IfcObjectPlacement placementParent =
                                (hasWorldAnchor && sitePlacements.TryGetValue(siteKey, out IfcObjectPlacement sp))
                                    ? sp
                                    : null;
                            // The placement origin is null, so the element sits at (0,0,0), or at
                            // the site placement when anchored. The mapping transform alone
                            // positions the geometry.
                            IfcProduct elInst = XbimCreateElement(model, instData.Type, instData.Name, shape, null, placementParent);
                            if (elInst == null) { failed++; continue; }
                            byStorey[stKey].Add(elInst);

                            XbimAddProperties(model, elInst, instData.Properties, data.PropertyTypes);
                            // Colour is attached to the instance's mapped item, not to the shared
                            // definition geometry, so instances of one definition can differ in
                            // colour.
                            XbimAddMaterialAndColor(model, elInst, shape, instData.MaterialName, instData.Color, matCache, styleCache);
                            exported++;
                        }

                        // The hierarchy must be built after both loops and before containment, so
                        // that every lazily created site, building and storey is included.
                        createSpatialHierarchy();
                        if (useBridgeSpatial && sites.Count > 0 && log != null)
                            log("[Xbim] Spatial hierarchy: IfcSite → IfcBridge → IfcBridgePart (per layer path).");

                        // Assign products into their Storeys
                        foreach (KeyValuePair<string, List<IIfcProduct>> kvp in byStorey)
                        {
                            // Storeys that ended up with no products get no containment
                            // relationship.
                            if (kvp.Value.Count == 0) continue;
                            if (!storeys.TryGetValue(kvp.Key, out object stObj)) continue;

                            // Each non-empty storey gets one containment relationship listing all
                            // its products.
                            if (stObj is IIfcSpatialStructureElement spatialSt)
                            {
                                model.Instances.New<IfcRelContainedInSpatialStructure>(r =>
                                {
                                    r.RelatingStructure = (IfcSpatialStructureElement)spatialSt;
                                    foreach (IIfcProduct p in kvp.Value) r.RelatedElements.Add((IfcProduct)p);
                                });
                            }
                        }

                        // The commit must come before SaveAs so that the saved file holds every
                        // entity created above.
                        txn.Commit();
                        if (log != null) log($"[Xbim]   ✓ Exported : {exported}");
                        if (failed > 0 && log != null) log($"[Xbim]   ✗ Failed   : {failed}");

                        // StorageType.Ifc writes the STEP text form to outputPath. Errors here are
                        // also caught below.
                        model.SaveAs(outputPath, StorageType.Ifc);
                        if (log != null) log("[Xbim] File saved: " + outputPath);
                    }
                }
            }
            catch (Exception ex)
            {
                if (log != null) log("[Xbim] FATAL: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This adds an IfcMapConversion from the model context to a projected CRS, using values
        /// taken from the document strings. Missing keys take defaults: 0 for Eastings, Northings
        /// and OrthogonalHeight, 1 for XAxisAbscissa, 0 for XAxisOrdinate and 1 for Scale. With
        /// those values the x axis is not rotated and no scaling is applied.
        /// </summary>
        private static void TryAddMapConversion(IfcStore model, IfcGeometricRepresentationContext ctx, Dictionary<string, string> doc, Action<string> log)
        {
            // Eastings is the only required key. Without it, nothing is added.
            if (doc == null || !doc.ContainsKey("IFC.MapConversion.Eastings")) return;
            try
            {
                // This name is used when no CRS name is given.
                string crsName = doc.TryGetValue("IFC.MapConversion.CRSName", out string c) ? c : "EPSG:4326";
                double E = Parse(doc, "IFC.MapConversion.Eastings", 0);
                double N = Parse(doc, "IFC.MapConversion.Northings", 0);
                double H = Parse(doc, "IFC.MapConversion.OrthogonalHeight", 0);
                double xa = Parse(doc, "IFC.MapConversion.XAxisAbscissa", 1);
                double xo = Parse(doc, "IFC.MapConversion.XAxisOrdinate", 0);
                double sc = Parse(doc, "IFC.MapConversion.Scale", 1);

                // The CRS gets its own metre unit instance, separate from the one in the project
                // unit assignment.
                IfcSIUnit siMetre = model.Instances.New<IfcSIUnit>(u =>
                {
                    u.UnitType = IfcUnitEnum.LENGTHUNIT; u.Name = IfcSIUnitName.METRE;
                });
                IfcProjectedCRS target = model.Instances.New<IfcProjectedCRS>(pc =>
                {
                    pc.Name = crsName;
                    pc.MapUnit = siMetre;
                });
                model.Instances.New<IfcMapConversion>(m =>
                {
                    m.SourceCRS = ctx;
                    m.TargetCRS = target;
                    m.Eastings = E;
                    m.Northings = N;
                    m.OrthogonalHeight = H;
                    m.XAxisAbscissa = xa;
                    m.XAxisOrdinate = xo;
                    m.Scale = sc;
                });
            }
            catch (Exception ex)
            {
                if (log != null) log("[Xbim] MapConversion skipped: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads a number with invariant culture and returns dflt when the key is missing or the
        /// text does not parse. For example "12.5" gives 12.5, while "12,5" gives dflt.
        /// </summary>
        private static double Parse(Dictionary<string, string> doc, string key, double dflt)
        {
            if (doc.TryGetValue(key, out string s) &&
                double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
            return dflt;
        }

        /// <summary>
        /// Each call creates a new point entity. Points are not shared between callers.
        /// </summary>
        private static IfcCartesianPoint XbimPt(IfcStore m, double x, double y, double z)
        {
            return m.Instances.New<IfcCartesianPoint>(p => { p.SetXYZ(x, y, z); });
        }

        /// <summary>
        /// Each call creates a new direction entity from the given components, which are passed
        /// through as given.
        /// </summary>
        private static IfcDirection XbimDir(IfcStore m, double x, double y, double z)
        {
            return m.Instances.New<IfcDirection>(d => { d.SetXYZ(x, y, z); });
        }

        /// <summary>
        /// The placement has no PlacementRelTo, so it is absolute in world coordinates at (x, y, z)
        /// with default axes.
        /// </summary>
        private static IfcLocalPlacement XbimLocalPlacement(IfcStore m, double x, double y, double z)
        {
            return m.Instances.New<IfcLocalPlacement>(p =>
            {
                p.RelativePlacement = m.Instances.New<IfcAxis2Placement3D>(ax =>
                {
                    ax.Location = XbimPt(m, x, y, z);
                });
            });
        }

        /// <summary>
        /// This is the IFC4x3 form of XbimLocalPlacement, used for bridge and bridge-part entities.
        /// </summary>
        private static Xbim.Ifc4x3.GeometricConstraintResource.IfcLocalPlacement XbimLocalPlacement4x3(
            IfcStore m, double x, double y, double z)
        {
            return m.Instances.New<Xbim.Ifc4x3.GeometricConstraintResource.IfcLocalPlacement>(p =>
            {
                p.RelativePlacement = m.Instances.New<Xbim.Ifc4x3.GeometryResource.IfcAxis2Placement3D>(ax =>
                {
                    ax.Location = m.Instances.New<Xbim.Ifc4x3.GeometryResource.IfcCartesianPoint>(pt => pt.SetXYZ(x, y, z));
                });
            });
        }

        /// <summary>
        /// This wraps a triangulated face set as a Body representation of type Tessellation.
        /// </summary>
        private static IfcShapeRepresentation XbimBodyShape(IfcStore m, IfcGeometricRepresentationSubContext ctx, IfcGeometricRepresentationItem item)
        {
            return m.Instances.New<IfcShapeRepresentation>(sr =>
            {
                sr.ContextOfItems = ctx;
                sr.RepresentationIdentifier = "Body";
                sr.RepresentationType = "Tessellation";
                sr.Items.Add(item);
            });
        }

        /// <summary>
        /// This wraps a shell-based surface model as a Body representation of type SurfaceModel.
        /// </summary>
        private static IfcShapeRepresentation XbimBodyShapeSurface(IfcStore m, IfcGeometricRepresentationSubContext ctx, IfcShellBasedSurfaceModel sbsm)
        {
            return m.Instances.New<IfcShapeRepresentation>(sr =>
            {
                sr.ContextOfItems = ctx;
                sr.RepresentationIdentifier = "Body";
                sr.RepresentationType = "SurfaceModel";
                sr.Items.Add(sbsm);
            });
        }

        /// <summary>
        /// Mesh triangles → IfcShellBasedSurfaceModel (IfcFace + IfcPolyLoop).
        /// </summary>
        private static IfcShellBasedSurfaceModel XbimShellMeshFromTriangles(
            IfcStore m, List<double> verts, List<int> faces)
        {
            // The guard repeats the caller's minimum of one triangle, so the method is also safe
            // to call directly.
            if (verts == null || faces == null || verts.Count < 9 || faces.Count < 3) return null;
            // Trailing coordinates that do not complete a triple are ignored. One point entity is
            // made per vertex and shared by every face that uses it.
            int nV = verts.Count / 3;
            IfcCartesianPoint[] pts = new IfcCartesianPoint[nV];
            for (int i = 0; i < nV; i++)
                pts[i] = XbimPt(m, verts[i * 3], verts[i * 3 + 1], verts[i * 3 + 2]);

            List<IfcFace> faceEnts = new List<IfcFace>();
            // The loop only takes complete index triples, so one or two leftover indices are
            // ignored.
            for (int t = 0; t + 2 < faces.Count; t += 3)
            {
                int a = faces[t], b = faces[t + 1], c = faces[t + 2];
                // Triangles with a negative index or one past the vertex count are skipped rather
                // than failing the whole mesh.
                if (a < 0 || b < 0 || c < 0 || a >= nV || b >= nV || c >= nV) continue;
                IfcPolyLoop poly = m.Instances.New<IfcPolyLoop>(pl =>
                {
                    pl.Polygon.Add(pts[a]);
                    pl.Polygon.Add(pts[b]);
                    pl.Polygon.Add(pts[c]);
                });
                IfcFaceBound outer = m.Instances.New<IfcFaceOuterBound>(fb =>
                {
                    fb.Bound = poly;
                    // Orientation true keeps the loop direction as given, so face normals follow
                    // the input winding.
                    fb.Orientation = true;
                });
                faceEnts.Add(m.Instances.New<IfcFace>(f =>
                {
                    f.Bounds.Add(outer);
                }));
            }
            // Null is returned when every triangle was skipped, and callers count the object as
            // failed.
            if (faceEnts.Count == 0) return null;

            // All faces go into one open shell, so the mesh does not have to be closed or
            // manifold.
            IfcOpenShell openShell = m.Instances.New<IfcOpenShell>(os =>
            {
                foreach (IfcFace f in faceEnts)
                    os.CfsFaces.Add(f);
            });

            return m.Instances.New<IfcShellBasedSurfaceModel>(sbsm =>
            {
                sbsm.SbsmBoundary.Add(openShell);
            });
        }

        /// <summary>
        /// Mesh → IfcTriangulatedFaceSet (IFC 4.0 allows IfcCartesianPointList3D as source).
        /// </summary>
        private static IfcTriangulatedFaceSet XbimTriangulatedFaceSet(IfcStore m, List<double> verts, List<int> faces)
        {
            // The guard requires at least one vertex triple and one index triple.
            if (verts == null || faces == null || verts.Count < 9 || faces.Count < 3) return null;

            IfcCartesianPointList3D ptList = m.Instances.New<IfcCartesianPointList3D>(pl =>
            {
                for (int i = 0; i < verts.Count - 2; i += 3)
                {
                    // Requesting the row at the current count appends a new empty coordinate row,
                    // which is then filled with one x, y, z triple.
                    ICollection<IfcLengthMeasure> coords = pl.CoordList.GetAt(pl.CoordList.Count);
                    coords.Add(new IfcLengthMeasure(verts[i]));
                    coords.Add(new IfcLengthMeasure(verts[i + 1]));
                    coords.Add(new IfcLengthMeasure(verts[i + 2]));
                }
            });

            IfcTriangulatedFaceSet mesh = m.Instances.New<IfcTriangulatedFaceSet>(ts =>
            {
                ts.Coordinates = ptList;
                ts.Closed = false;

                // nV is the number of complete vertex triples and is the upper bound for the
                // 1-based indices.
                int nV = verts.Count / 3;
                for (int t = 0; t < faces.Count - 2; t += 3)
                {
                    // 1-based
                    int i1 = faces[t] + 1;
                    // For example, face (0, 1, 2) is stored as (1, 2, 3).
                    int i2 = faces[t + 1] + 1;
                    int i3 = faces[t + 2] + 1;
                    // Triangles whose indices fall outside 1..nV after the shift are skipped.
                    if (i1 < 1 || i2 < 1 || i3 < 1 || i1 > nV || i2 > nV || i3 > nV) continue;
                    ts.CoordIndex.GetAt(ts.CoordIndex.Count).AddRange(new IfcPositiveInteger[]
                    {
                        new IfcPositiveInteger(i1), new IfcPositiveInteger(i2), new IfcPositiveInteger(i3)
                    });
                }
            });
            // When no triangle survived, null is returned and the caller counts a failure.
            if (mesh.CoordIndex.Count <= 0) return null;

            return mesh;
        }

        /// <summary>
        /// Builds one product with its own placement and product definition shape wrapping the
        /// given representation. The IFC class is chosen from the type name.
        /// </summary>
        private static IfcProduct XbimCreateElement(IfcStore m, string ifcType, string name, IfcShapeRepresentation shape,
            List<double> placementOrigin = null, IfcObjectPlacement placementParent = null)
        {
            IfcLocalPlacement placement;

            IfcProductDefinitionShape pds = m.Instances.New<IfcProductDefinitionShape>(p =>
            {
                p.Representations.Add(shape);
            });

            // A placement origin with fewer than three values is treated as the origin.
            double ox = 0, oy = 0, oz = 0;
            if (placementOrigin != null && placementOrigin.Count >= 3)
            {
                ox = placementOrigin[0];
                oy = placementOrigin[1];
                oz = placementOrigin[2];
            }

            // Nested placement (World anchor → IfcSite) when a parent placement is given
            if (placementParent != null)
            {
                // With a parent, the offset is relative to the site placement, which already sits
                // at the world anchor.
                placement = m.Instances.New<IfcLocalPlacement>(lp =>
                {
                    lp.PlacementRelTo = placementParent;
                    lp.RelativePlacement = m.Instances.New<IfcAxis2Placement3D>(ax =>
                    {
                        ax.Location = XbimPt(m, ox, oy, oz);
                    });
                });
            }
            else
            {
                placement = XbimLocalPlacement(m, ox, oy, oz);
            }

            // The match is exact and case-sensitive after trimming. "IfcWall" gives a wall, while
            // "ifcwall", an unknown name or null gives an IfcBuildingElementProxy of type
            // NOTDEFINED.
            switch ((ifcType ?? "").Trim())
            {
                case "IfcWall":
                    return m.Instances.New<IfcWall>(e => { e.Name = name; e.ObjectPlacement = placement; e.Representation = pds; });
                case "IfcSlab":
                    return m.Instances.New<IfcSlab>(e => { e.Name = name; e.ObjectPlacement = placement; e.Representation = pds; });
                case "IfcColumn":
                    return m.Instances.New<IfcColumn>(e => { e.Name = name; e.ObjectPlacement = placement; e.Representation = pds; });
                case "IfcBeam":
                    return m.Instances.New<IfcBeam>(e => { e.Name = name; e.ObjectPlacement = placement; e.Representation = pds; });
                case "IfcDoor":
                    return m.Instances.New<IfcDoor>(e => { e.Name = name; e.ObjectPlacement = placement; e.Representation = pds; });
                case "IfcWindow":
                    return m.Instances.New<IfcWindow>(e => { e.Name = name; e.ObjectPlacement = placement; e.Representation = pds; });
                case "IfcRoof":
                    return m.Instances.New<IfcRoof>(e => { e.Name = name; e.ObjectPlacement = placement; e.Representation = pds; });
                case "IfcStair":
                    return m.Instances.New<IfcStair>(e => { e.Name = name; e.ObjectPlacement = placement; e.Representation = pds; });
                case "IfcRamp":
                    return m.Instances.New<IfcRamp>(e => { e.Name = name; e.ObjectPlacement = placement; e.Representation = pds; });
                case "IfcFooting":
                    return m.Instances.New<IfcFooting>(e => { e.Name = name; e.ObjectPlacement = placement; e.Representation = pds; });
                case "IfcMember":
                    return m.Instances.New<IfcMember>(e => { e.Name = name; e.ObjectPlacement = placement; e.Representation = pds; });
                case "IfcPlate":
                    return m.Instances.New<IfcPlate>(e => { e.Name = name; e.ObjectPlacement = placement; e.Representation = pds; });
                case "IfcCovering":
                    return m.Instances.New<IfcCovering>(e => { e.Name = name; e.ObjectPlacement = placement; e.Representation = pds; });
                default:
                    return m.Instances.New<IfcBuildingElementProxy>(e =>
                    {
                        e.Name = name; e.ObjectPlacement = placement; e.Representation = pds;
                        e.PredefinedType = IfcBuildingElementProxyTypeEnum.NOTDEFINED;
                    });
            }
        }

        /// <summary>
        /// Groups an object's properties into property sets. Each set becomes one IfcPropertySet
        /// linked to this element alone, so sets are not shared between elements.
        /// </summary>
        private static void XbimAddProperties(IfcStore m, IfcProduct el, Dictionary<string, string> props, Dictionary<string, string> propertyTypes)
        {
            if (props == null || props.Count == 0) return;

            // Parse and group by PropertySet: the text before the first dot names the set.
            Dictionary<string, string> types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Type hints with blank keys or values are dropped. The rest are matched ignoring
            // case.
            if (propertyTypes != null)
            {
                foreach (KeyValuePair<string, string> pt in propertyTypes)
                {
                    if (!string.IsNullOrWhiteSpace(pt.Key) && !string.IsNullOrWhiteSpace(pt.Value))
                        types[pt.Key] = pt.Value;
                }
            }

            Dictionary<string, Dictionary<string, string>> grouped = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> kvp in props)
            {
                // The bracket suffix is removed before grouping, and its text is not used as a
                // type. Types come only from propertyTypes. For example,
                // "Pset_WallCommon.FireRating [text]" becomes set "Pset_WallCommon" and property
                // "FireRating".
                string key = StripTypeBracket(kvp.Key);

                string pset;
                string prop;
                int firstDot = key.IndexOf('.');
                // Requiring a dot after the first character means that a key with no dot, or a key
                // starting with one such as ".x", goes into the Custom set unsplit.
                if (firstDot > 0)
                {
                    pset = key.Substring(0, firstDot);
                    prop = key.Substring(firstDot + 1);
                }
                else
                {
                    pset = "Custom";
                    prop = key;
                }

                // Set names group ignoring case and keep the first casing seen. Property names
                // within a set are case-sensitive. A later duplicate key overwrites the earlier
                // value, and a null value becomes an empty string.
                if (!grouped.ContainsKey(pset)) grouped[pset] = new Dictionary<string, string>();
                grouped[pset][prop] = kvp.Value ?? "";
            }

            // Create Property Sets & Link
            foreach (KeyValuePair<string, Dictionary<string, string>> pset in grouped)
            {
                List<IfcProperty> ifcProps = pset.Value.Select(p =>
                {
                    // The type hint is looked up by the stripped "Set.Property" key. When there is
                    // no hint, measure stays null, which gives a label value.
                    string t = pset.Key + "." + p.Key;
                    types.TryGetValue(t, out string measure);
                    return m.Instances.New<IfcPropertySingleValue>(pv =>
                    {
                        pv.Name = p.Key;
                        pv.NominalValue = XbimCreateNominalValue(measure, p.Value);
                    });
                }).ToList<IfcProperty>();

                IfcPropertySet ifcPset = m.Instances.New<IfcPropertySet>(ps =>
                {
                    ps.Name = pset.Key;
                    foreach (IfcProperty ip in ifcProps) ps.HasProperties.Add(ip);
                });

                m.Instances.New<IfcRelDefinesByProperties>(r =>
                {
                    r.RelatingPropertyDefinition = ifcPset;
                    r.RelatedObjects.Add(el);
                });
            }
        }

        /// <summary>
        /// Removes a trailing "[...]" suffix and the whitespace before it. For example "Width
        /// [length]" becomes "Width". A key that starts with "[" is returned unchanged.
        /// </summary>
        private static string StripTypeBracket(string key)
        {
            if (string.IsNullOrEmpty(key)) return key;
            if (key.EndsWith("]", StringComparison.Ordinal) && key.LastIndexOf('[') > 0)
                return key.Substring(0, key.LastIndexOf('[')).TrimEnd();
            return key;
        }

        /// <summary>
        /// Maps short type names to IFC type names. For example "Number" gives IfcReal and a blank
        /// value gives IfcLabel. For other values only the "Ifc" prefix is re-cased, so "ifcText"
        /// becomes "IfcText", while "IFCTEXT" becomes "IfcTEXT" and then matches no typed case.
        /// </summary>
        private static string NormalizeMeasureType(string raw)
        {
            if (string.IsNullOrWhiteSpace(raw)) return "IfcLabel";
            string t = raw.Trim().ToLowerInvariant();
            switch (t)
            {
                case "text":
                case "string":
                case "label":
                    return "IfcLabel";
                case "real":
                case "number":
                    return "IfcReal";
                case "integer":
                case "int":
                    return "IfcInteger";
                case "bool":
                case "yesno":
                case "boolean":
                    return "IfcBoolean";
                case "length":
                    return "IfcLengthMeasure";
                case "area":
                    return "IfcAreaMeasure";
                case "volume":
                    return "IfcVolumeMeasure";
                default:
                    string s = raw.Trim();
                    if (s.StartsWith("Ifc", StringComparison.OrdinalIgnoreCase))
                        return "Ifc" + s.Substring(3);
                    return s;
            }
        }

        /// <summary>
        /// Accepts true, 1, yes or y and false, 0, no or n, ignoring case and surrounding spaces.
        /// Any other text, or null, returns false with result false.
        /// </summary>
        private static bool TryParseBool(string value, out bool result)
        {
            result = false;
            if (value == null) return false;
            string v = value.Trim().ToLowerInvariant();
            if (v == "true" || v == "1" || v == "yes" || v == "y") { result = true; return true; }
            if (v == "false" || v == "0" || v == "no" || v == "n") { result = false; return true; }
            return false;
        }

        /// <summary>
        /// Typed nominal value for IfcPropertySingleValue.
        /// </summary>
        private static IfcValue XbimCreateNominalValue(string measureType, string value)
        {
            // The switch below is case-sensitive on the normalized name, so only the exact
            // spellings produced by NormalizeMeasureType select a typed value.
            string mt = NormalizeMeasureType(measureType);
            string v = value ?? "";

            try
            {
                switch (mt)
                {
                    case "IfcBoolean":
                        if (TryParseBool(v, out bool b))
                            return new IfcBoolean(b);
                        return new IfcLabel(v);

                    case "IfcInteger":
                        // Integer style rejects decimals, so "3.0" typed as integer is stored as
                        // the label "3.0".
                        if (int.TryParse(v.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                            return new IfcInteger(i);
                        return new IfcLabel(v);

                    case "IfcReal":
                        if (double.TryParse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double r))
                            return new IfcReal(r);
                        return new IfcLabel(v);

                    case "IfcLengthMeasure":
                        // Numbers are parsed with invariant culture. For example, "2.5" as length
                        // gives an IfcLengthMeasure of 2.5, while "2,5" stays a label.
                        if (double.TryParse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double len))
                            return new IfcLengthMeasure(len);
                        return new IfcLabel(v);

                    case "IfcAreaMeasure":
                        if (double.TryParse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double ar))
                            return new IfcAreaMeasure(ar);
                        return new IfcLabel(v);

                    case "IfcVolumeMeasure":
                        if (double.TryParse(v.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double vo))
                            return new IfcVolumeMeasure(vo);
                        return new IfcLabel(v);

                    case "IfcText":
                        return new IfcText(v);

                    case "IfcIdentifier":
                        return new IfcIdentifier(v);

                    default:
                        return new IfcLabel(v);
                }
            }
            catch
            {
                return new IfcLabel(v);
            }
        }

        /// <summary>
        /// Links the element to a shared named material and styles its first representation item
        /// with a shared colour. Either part is skipped when its input is missing.
        /// </summary>
        private static void XbimAddMaterialAndColor(IfcStore m, IfcProduct el, IfcShapeRepresentation shape, string matName, List<double> color,
            Dictionary<string, IfcMaterial> matCache, Dictionary<string, IfcSurfaceStyle> styleCache)
        {
            if (!string.IsNullOrEmpty(matName))
            {
                if (!matCache.TryGetValue(matName, out IfcMaterial mat))
                {
                    mat = m.Instances.New<IfcMaterial>(mt => { mt.Name = matName; });
                    matCache[matName] = mat;
                }

                m.Instances.New<IfcRelAssociatesMaterial>(r =>
                {
                    r.RelatingMaterial = mat;
                    r.RelatedObjects.Add(el);
                });
            }

            // A colour needs at least three components, and a representation with at least one
            // item to attach the style to. Components beyond the third are ignored.
            if (color != null && color.Count >= 3 && shape.Items.Count > 0)
            {
                // The round-trip format keeps keys exact. For example (0.5, 0.25, 1) gives
                // "0.5|0.25|1", so nearly equal colours still get separate styles.
                string styleKey = string.Format(CultureInfo.InvariantCulture, "{0:R}|{1:R}|{2:R}", color[0], color[1], color[2]);
                if (!styleCache.TryGetValue(styleKey, out IfcSurfaceStyle surfStyle))
                {
                    IfcColourRgb rgb = m.Instances.New<IfcColourRgb>(c =>
                    {
                        // The components are written to the colour as given, without rescaling.
                        c.Red = color[0]; c.Green = color[1]; c.Blue = color[2];
                    });
                    IfcSurfaceStyleShading shading = m.Instances.New<IfcSurfaceStyleShading>(ss =>
                    {
                        ss.SurfaceColour = rgb;
                    });
                    surfStyle = m.Instances.New<IfcSurfaceStyle>(ss =>
                    {
                        ss.Name = "Color";
                        ss.Side = IfcSurfaceSide.BOTH;
                        ss.Styles.Add(shading);
                    });
                    styleCache[styleKey] = surfStyle;
                }

                // A new styled item is created per element even when its surface style is reused.
                // It targets the first item, which is the mesh, the surface model or, for
                // instances, the mapped item.
                m.Instances.New<IfcStyledItem>(si =>
                {
                    si.Item = shape.Items.First();
                    si.Styles.Add(surfStyle);
                });
            }
        }

        /// <summary>
        /// OpenBIM layer path: Project::Site::Building::Storey.
        /// </summary>
        private static (string Project, string Site, string Building, string Storey) ParseLayerSpatial(string layerPath)
        {
            string[] parts = (layerPath ?? "").Split(new[] { "::" }, StringSplitOptions.None);
            string Seg(int i)
            {
                if (i >= parts.Length || string.IsNullOrWhiteSpace(parts[i])) return "Default";
                return parts[i].Trim();
            }
            return (Seg(0), Seg(1), Seg(2), Seg(3));
        }

        /// <summary>
        /// Segments are joined with the U+001F separator so that createSpatialHierarchy can split
        /// keys back into their segments.
        /// </summary>
        private static string SpatialKeySite(string proj, string site)
        {
            return proj + "\x1F" + site;
        }

        /// <summary>
        /// The building key extends the site key, so its first two segments identify the parent
        /// site.
        /// </summary>
        private static string SpatialKeyBuilding(string proj, string site, string building)
        {
            return proj + "\x1F" + site + "\x1F" + building;
        }

        /// <summary>
        /// The storey key holds all four segments, so its first three identify the parent building.
        /// </summary>
        private static string SpatialKeyStorey(string proj, string site, string building, string storey)
        {
            return proj + "\x1F" + site + "\x1F" + building + "\x1F" + storey;
        }
    }
}
