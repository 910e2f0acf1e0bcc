/*
 * Builds the visible and collision meshes of a surface from a 2D polygon. The constructor finds or
 * creates a child object named "surface" under the given parent and makes sure it has a mesh
 * filter and a renderer. Generate then turns the polygon's curved outline, scaled by
 * PolygonScaleFactor, into an extruded mesh on that child. It also builds a separate outlined,
 * convex collider on the parent. The constructor must run first, since Generate reads the child
 * and parent it stores, and Generate changes the polygon it is given by closing it and updating
 * its bounds.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
namespace Zalnorel
{
    public class SurfaceGenerator
    {
        #region Attributes
        /// <summary>
        /// Scaled copy of the last polygon passed to Generate, in scene units; it feeds both the
        /// render mesh and the collision outline.
        /// </summary>
        Polygon _transformedPolygon;

        RimGenerator _rimGenerator;

        private GameObject _theSurface;
        private GameObject _surface;
        public const float PolygonScaleFactor = 0.01f; //Polygon were built at scale 100
        #endregion


        public SurfaceGenerator(GameObject parentGameObject)
        {
            try
            {
                _theSurface = parentGameObject;

                // Reuses an existing "surface" child, so building a generator again on the same
                // parent does not add a second one.
                Transform surfaceTransform = _theSurface.transform.Find("surface");
                _surface = surfaceTransform != null ? surfaceTransform.gameObject : null;
                if (_surface == null)
                {
                    _surface = new GameObject("surface");
                    _surface.transform.parent = _theSurface.transform;
                    _surface.transform.localPosition = Vector3.zero;
                    _surface.transform.localRotation = Quaternion.identity;
                    _surface.transform.localScale = Vector3.one;
                }

                if (_surface.GetComponent<MeshFilter>() == null)
                {
                    _surface.AddComponent<MeshFilter>();
                }

                MeshRenderer mesh_renderer = _surface.GetComponent<MeshRenderer>() as MeshRenderer;

                // Only a newly added renderer gets a material from the shader resource; a renderer
                // that already exists keeps its own material.
                if (mesh_renderer == null)
                {
                    mesh_renderer = _surface.AddComponent<MeshRenderer>();
                    Material material = new Material(Resources.Load<Shader>("shaders/Zalnorel_Fullmaterial v2"));
                    mesh_renderer.material = material;
                }

                mesh_renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
            catch (Exception)
            {
                // Any exception during setup is only logged, which can leave _surface null;
                // Generate then skips the render mesh but still builds the collider.
                Debug.LogError("SurfaceGenerator could not be created!");
            }
        }

        public void Generate(Polygon polygon)
        {
            // Fewer than three points cannot enclose an area, so nothing is generated and the
            // previous meshes stay as they were.
            if (polygon.GetPoints().Count < 3)
                return;

            //we make sure the polygon has an internal loop
            if (!polygon.IsClosed())
            {
                polygon.Close();
            }

            polygon.UpdateBounds();



            Vector2 displacement;
            PolygonRawData generatedPoints = new PolygonRawData();

            //points with effects from curvature
            List<Vector2> obtainedPoints = polygon.GenerateWithCurve();

            //we apply to the main surface
            foreach (var point in obtainedPoints)
            {
                // Example: a curve point at (150, -40) becomes (1.5, -0.4).
                displacement = point * PolygonScaleFactor;


                generatedPoints.Add(displacement);
            }

            _transformedPolygon = new Polygon(generatedPoints);

            if (_surface != null)
            {
                MeshFilter mesh_filter = _surface.GetComponent<MeshFilter>();
                MeshRenderer mesh_renderer = _surface.GetComponent<MeshRenderer>() as MeshRenderer;

                Mesh mesh = mesh_filter.mesh;

                // Extrudes the scaled polygon into the child's mesh with a depth of -0.015 scene
                // units.
                PolygonExtruder polygonExtruder = new PolygonExtruder(_transformedPolygon, mesh,
                    -0.015f,
                    true,
                    true,
                    false);
                polygonExtruder.Generate();
                mesh.RecalculateNormals();

                mesh.RecalculateBounds();

                // Forces one submesh and one shared material, so the mesh and its renderer stay
                // matched after extrusion.
                if (mesh.subMeshCount > 1 || mesh_renderer.sharedMaterials.Length > 1)
                {
                    mesh.subMeshCount = 1;
                    Material[] materials = new Material[1];
                    materials[0] = mesh_renderer.sharedMaterial;
                    mesh_renderer.sharedMaterials = materials;
                }

                // UV coordinates are recomputed only after the new geometry exists; this expects a
                // DynamicMapper on the child.
                _theSurface.transform.Find("surface").GetComponent<DynamicMapper>().GetMapper().RecalculateTextureCoordinate(1);

                var csg = _theSurface.transform.Find("surface").GetComponent<CSGObject>();
                if (csg != null)
                {
                    csg.RebuildMesh();
                }
            }



            Mesh mesh_collision = new Mesh();
            mesh_collision.name = "collision";

            // The collider uses the polygon outlined by 0.33 and a deeper extrusion of -0.06, kept
            // apart from the render mesh.
            Polygon outlinedPolygon = PolygonOperation.GetOutlinedPolygon(_transformedPolygon, 0.33f);


            PolygonExtruder polygonExtruder_2 = new PolygonExtruder(outlinedPolygon, mesh_collision, -0.06f, true, false, false);
            polygonExtruder_2.Generate();
            mesh_collision.RecalculateNormals();
            mesh_collision.RecalculateBounds();

            MeshCollider mc = _theSurface.GetComponent<MeshCollider>() as MeshCollider;
            if (mc == null)
            {
                mc = _theSurface.AddComponent<MeshCollider>() as MeshCollider;
            }
            mc.convex = true;
            // Only a mesh named "collision", as made here, is destroyed before replacement, so
            // each call frees the previous generated collider mesh while a mesh assigned elsewhere
            // is left alone.
            if (mc.sharedMesh != null && mc.sharedMesh.name == "collision")
            {
                UnityEngine.Object.Destroy(mc.sharedMesh);
            }
            mc.sharedMesh = mesh_collision;
        }

        public GameObject GetParentGameObject()
        {
            return _theSurface;
        }

    }
}
