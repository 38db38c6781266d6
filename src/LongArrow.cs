/*
 * Draws one pooled route arrow between two grid points, with a small panel of material icons, in
 * either the ground view or the orbital view. LongArrows feeds it through SetLine and sets active
 * every frame. LateUpdate hides it when it is inactive or lacks endpoints and redraws it itself in
 * ground view, while orbital drawing is driven from outside through ShowOrbital. Both views shift
 * the line sideways, and icon clicks come back through DeleteRoute.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Brinetor {
    public class LongArrow : MonoBehaviour, IPoolable {

        private Point          from;
        private Point          to;

        public Transform       line;
        public Transform       quad;
        public Material        material;


      
        public bool              active      = true;
        /// <summary>
        /// Shared by all arrows. lineWidth sets the ground quad width. lineStretch and
        /// orbitalStretch multiply the line length passed to the material in the ground and orbital
        /// views.
        /// </summary>
        public static float      lineWidth   = 0.3f;
        public static float      lineStretch = 2f;
        public static float      orbitalStretch = 1f;
        public static float      lineSpeed   = 2f;

        public Building building = null;
        public bool     showBox  = true;

        public Image     box;
        /// <summary>
        /// One icon per material type, indexed by the type's integer value.
        /// </summary>
        public Image[]   boxMats;
        public GameObject boxMatPrefab;
        public GameObject boxPanel;

        private List<Mats.Type> matTypes = new List<Mats.Type>();

        /// <summary>
        /// Slot 0 reuses the prefab object with whatever sprite it already has. Later slots are
        /// copies under box with the matching blueprint icon. LongArrowClick treats an icon's
        /// sibling index as its material index, so box's child order must match this order.
        /// </summary>
        void Start() {
            material = transform.GetChild(0).GetComponent<MeshRenderer>().material;
            boxMats = new Image[MatManager.NumOfMatTypes()];
            boxMats[0] = boxMatPrefab.GetComponent<Image>();
            for(int i = 1; i < MatManager.NumOfMatTypes(); i++) {
                GameObject go = Instantiate(boxMatPrefab, box.transform);
                boxMats[i] = go.GetComponent<Image>();
                boxMats[i].sprite = MatManager.instance.blueprints[i].icon;
            }
        }
        /// <summary>
        /// matTypes is stored by reference, so Box reads the caller's own list and OnReturn clears
        /// it.
        /// </summary>
        public void SetLine(Point from, Point to, List<Mats.Type> matTypes, Building building, bool showBox) {
            if(!active) {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            this.from    = from;
            this.to      = to;
            this.matTypes = matTypes;
            this.building = building;
            this.showBox  = showBox;
        }

        void LateUpdate() {
            if(!active) {
                gameObject.SetActive(false);
                return;
            }
            // OnReturn nulls both ends, so a returned arrow stays hidden until SetLine supplies
            // new ones.
            if(from == null || to == null) {
                gameObject.SetActive(false);
                return;
            }
            
            gameObject.SetActive(true);
            // Only ground view is drawn here. Orbital drawing happens when LongArrows calls
            // ShowOrbital.
            if(GameManager.instance.gameView == GameManager.GameView.ground) {
                ShowGround();
            }
            boxPanel.SetActive(showBox);
        }

        /// <summary>
        /// Moves a surface point onto a sphere of radius 100 around the orbital camera, along the
        /// camera-to-point direction.
        /// </summary>
        Vector3 Project(Point point) {
            Vector3 normalised = (Orbital.instance.orbitalCamera.PointToSurfaceVec(point, 0) - Orbital.instance.orbitalCamera.orbitCamera.transform.position);
            normalised.Normalize();
            return Orbital.instance.orbitalCamera.orbitCamera.transform.position + normalised*100f;
        }
        
        public ObjectPool objectPool { get; set; }

        void ShowGround() {
            if(!active) {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
             // Ground view always shows the icon panel, whatever showBox SetLine received.
             showBox = true;
            boxPanel.SetActive(showBox);
            Vector3 vecTo   = Grid.PointToVec3(to)   + Utils.halfVec;
            Vector3 vecFrom = Grid.PointToVec3(from) + Utils.halfVec;


            // The cross product with up gives a horizontal perpendicular whose side flips with
            // direction. Routes A-to-B and B-to-A are therefore offset 0.2 units to opposite sides
            // instead of overlapping.
            Vector3 shifter = (Vector3.Cross((vecTo - vecFrom), Vector3.up)).normalized * 0.2f;
            vecTo += shifter;
            vecFrom += shifter;


            Vector3 middle = vecFrom + (vecTo - vecFrom) * 0.5f;

            line.position = middle;
            line.LookAt(vecTo);
            float distance = Vector3.Distance(vecFrom, vecTo);
            quad.localScale = new Vector3(lineWidth, distance, 1);
            material.SetFloat(Orbital.rallyLineStretch, distance * lineStretch);
            quad.gameObject.SetActive(true);

            // The panel sits one unit ahead of the midpoint. Viewport values from 0 to 1 become
            // pixels measured from screen centre; for example, x 0.75 on a 1920-wide screen gives
            // 480.
            Vector2 boxPosition = Ground.instance.groundCam.cam.WorldToViewportPoint(middle + line.transform.forward);
            Vector2 BoxProcent = new Vector2(
                boxPosition.x * Screen.width - (Screen.width*0.5f),
                boxPosition.y * Screen.height - (Screen.height*0.5f)
            );
            box.rectTransform.anchoredPosition = BoxProcent;

            Box();
        }
        public void ShowOrbital() {
            if(!active) {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            OrbitalCamera oc = Orbital.instance.orbitalCamera;
            Vector3 vecFrom = oc.PointToSurfaceVec(from, 0);
            // Hides the arrow if either end is on the dark side, as OrbitalCamera judges it.
            if(oc.IsOnDarkSide(vecFrom)) {
                gameObject.SetActive(false);
                return;
            }
            Vector3 vecTo = oc.PointToSurfaceVec(to, 0);
            if(oc.IsOnDarkSide(vecTo)) {
                gameObject.SetActive(false);
                return;
            }

            // projTo holds the projection of from and projFrom that of to, so despite the names
            // the line is aimed at the to end.
            Vector3 projTo   = Project(from);
            Vector3 projFrom = Project(to);

            // The sideways shift is perpendicular to both the line and the view direction and
            // grows with zoom: 0.5 at zoom 0, 1.0 at zoom 25.
            Vector3 shifter = (Vector3.Cross((projFrom - projTo), -((oc.orbitCamera.transform.forward)))).normalized * (0.5f + oc.zoomLevel/50f);
            projTo   += shifter;
            projFrom += shifter;

           





            
            Vector3     middle   = projTo + (projFrom - projTo) * 0.5f;
            line.position        = middle;
            line.LookAt(projFrom, -((oc.orbitCamera.transform.forward)));
            float       distance = Vector3.Distance(projTo, projFrom);
            quad.localScale      = new Vector3(1, distance, 1);
            material.SetFloat(Orbital.rallyLineStretch, distance * orbitalStretch);


            // The panel is placed and filled only in overlay state 0.
            if(RoutesOverlayButton.isOn == 0) {
                Vector2 boxPosition = (Vector2)oc.orbitCamera.WorldToViewportPoint(middle + line.transform.forward);
                Vector2 BoxProcent = new Vector2(
                    boxPosition.x * Screen.width - (Screen.width*0.5f),
                    boxPosition.y * Screen.height - (Screen.height*0.5f)
                );
                box.rectTransform.anchoredPosition = BoxProcent;
            Box();
            }
            
        }
        /// <summary>
        /// Panel width is 32 pixels per shown material plus 4, and height is 36, so two materials
        /// give 68 by 36.
        /// </summary>
        public void Box() {
            if(!showBox) {
                boxPanel.gameObject.SetActive(false);
                return;
            }
            boxPanel.gameObject.SetActive(true);
            int numMats = 0;
             for(int i = 0; i < boxMats.Length; i++) {
                if(matTypes != null && matTypes.Contains((Mats.Type)i)) {
                    numMats++;
                    boxMats[i].gameObject.SetActive(true);
                } else {
                    boxMats[i].gameObject.SetActive(false);
                }
            }

            box.rectTransform.sizeDelta = new Vector2(numMats*32 + 4, 36);
        }

        public void OnRequest() {
            quad.gameObject.SetActive(true);
        }
        public void OnReturn() {
            from = null;
            to = null;
            building = null;
            matTypes.Clear();
        }
        /// <summary>
        /// building must be a StorageBuilding. Only its outgoing connections are searched, and the
        /// first one to this arrow's to point with the indexed material is deleted.
        /// </summary>
        public void DeleteRoute(int index) {
            StorageBuilding bld = building as StorageBuilding;
            Connection connection = null;
            foreach(Connection conn in bld.connections) {
                if(conn.toPoint == to && conn.matType == (Mats.Type)index) {
                    connection = conn;
                    break;
                }
            }
            if(connection != null) bld.DeleteRouteOf(connection, (Mats.Type)index);
        }
    }   
}
