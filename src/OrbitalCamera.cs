/*
 * While the game is in orbital view, this camera controller raycasts the mouse onto the earth
 * sphere each frame. It applies mouse drag, scroll zoom, edge scroll and key panning to camTarget,
 * then snaps that target back onto the sphere. The camera sits at negative local z behind the
 * target, so its distance is the zoom and also scales pan speed. Reaching zoom level 0 prepares
 * the ground at a grid point and switches the game view. Vector3.zero marks both a raycast miss
 * and no pending grab or zoom anchor. Init needs Grid.instance to exist, since it reads the earth
 * diameter.
 */
using UnityEngine;
using System;

namespace Brinetor
{ 
    public class OrbitalCamera : MonoBehaviour
    {
        public bool testMouse;
        public Environment environment;
        public Transform camTarget;
        public Camera orbitCamera;
        public Transform sun;
        public Transform sunLooker; 
        public Transform sunInDistance;
        /// <summary>
        /// Camera distances behind camTarget, indexed by zoomLevel. Settling at index 0 hands
        /// control to the ground view.
        /// </summary>
        public float[] zoomLevels;
        public int zoomLevel = 0;
        public LayerMask earthSphereLayer;
        public LayerMask earthMeshLayer;
        public GameObject techPanel;
        public LongArrows longArrows;
        public RallyPoint rallyPoint; 

        /// <summary>
        /// Sphere point grabbed when a drag began over the globe. Zero means the drag is outside
        /// the globe and uses screen-delta movement.
        /// </summary>
        Vector3 moveToWorldPos;
        Vector3 mouseWorldPos;
        /// <summary>
        /// Sphere point that cursor-anchored zoom keeps under zoomStartedSrceen. Zero means no
        /// anchor. Keys, edge scroll and a new drag clear it.
        /// </summary>
        Vector3 zoomToWorldPos = Vector3.zero;
        Vector3 northPole;
        Vector3 southPole;
        Vector3 lastMouseCoord;
        /// <summary>
        /// Converts mouse pixels into local translation while dragging outside the globe.
        /// </summary>
        public float outerMouseDrag;
        enum DragStarted { inside, outside }
        DragStarted dragStarted;
        public EdgeScroll edgeScroll;


        Vector3 zoomStartedSrceen;

        /// <summary>
        /// Largest |y| that camTarget may reach. Init replaces this default.
        /// </summary>
        public float maxLatitude = 7000f;

        public GameObject startGame;

        /// <summary>
        /// Reset at the start of MouseZoom and DoKeys, then set true in the frames where zoom
        /// animates or keys pan the target.
        /// </summary>
        public bool adjustingZoom = false;
        public bool adjustingPos = false;

        public void Init()
        {
            // Reference points on the y axis. The drag code pushes the target away from them when
            // it passes maxLatitude.
            northPole = new Vector3(0, Grid.instance.earthDiameter, 0f);
            southPole = new Vector3(0, -Grid.instance.earthDiameter, 0f);
            // Grid row 0 is one extreme of the latitude range in PointToSurfaceVec, so its height
            // with the sign flipped bounds travel toward either pole.
            maxLatitude = -PointToSurfaceVec(new Point(0, 0)).y;
        }

        void Update()
        {
            if (GameManager.instance.gameView != GameManager.GameView.orbital)
            {
                return;
            }
         
            // Computed once per frame. It is zero when the cursor misses the globe, and MouseDrag
            // compares against it.
            mouseWorldPos = RaycastScreenPoint(Input.mousePosition);
             
            // Input runs only when no menu window is open. Clamping and rally point display still
            // run every frame.
            if (!UI.instance.AnyMenuWindowOpened())
            {
                MouseDrag();
                MouseZoom();
                EdgeScroll();
                DoKeys();
            }

            // Runs after all movement so the target is re-clamped in latitude and snapped onto the
            // sphere before the frame renders.
            ReposCamera();
            rallyPoint.ShowOrbital();
            RallyPoints.instance.ShowOrbital();
        }

        void MouseDrag()
        {
            if (techPanel.activeSelf)
            {
                return;
            }

            // On press, a miss marks the drag as outside. Clearing zoomToWorldPos stops a pending
            // cursor-anchored zoom from fighting the drag.
            if (Settings.MouseMoveKeyDown())
            {
                moveToWorldPos = RaycastScreenPoint(Input.mousePosition);
                if(moveToWorldPos == Vector3.zero)
                {
                    dragStarted = DragStarted.outside;
                } else
                {
                    dragStarted = DragStarted.inside;
                }
                zoomToWorldPos = Vector3.zero;
            }
            // The return skips the lastMouseCoord update below, so that field keeps the previous
            // frame's position.
            if (Settings.MouseMoveKeyUp())
            {
                moveToWorldPos = Vector3.zero;
                return;
            }
            if (Settings.MouseMoveKeyPressed())
            {
                // If the cursor leaves the globe mid-drag, the grab point is dropped and
                // screen-delta mode takes over. If it comes back, the point under the cursor is
                // grabbed again so the drag resumes without a jump.
                if(mouseWorldPos == Vector3.zero)
                {
                    if (dragStarted == DragStarted.inside)
                    {
                        moveToWorldPos = Vector3.zero;
                        dragStarted = DragStarted.outside;
                    }
                } else if(dragStarted == DragStarted.outside)
                {
                    moveToWorldPos = RaycastScreenPoint(Input.mousePosition);
                    dragStarted = DragStarted.inside;
                }

                Vector3 moveDistance = Vector3.zero;
                // Outside mode moves by the pixel delta since last frame, scaled and applied in
                // the target's local space. For example, a 10 px move to the right gives
                // (-10,0,0)·outerMouseDrag. A zero lastMouseCoord skips the move.
                if(moveToWorldPos == Vector3.zero)
                {
                    if(lastMouseCoord != Vector3.zero)
                    {
                        moveDistance = (lastMouseCoord - Input.mousePosition);
                        moveDistance = moveDistance * outerMouseDrag;
                        camTarget.Translate(moveDistance, Space.Self);
                        // If a move crosses maxLatitude, the target is pushed away from the pole
                        // by the same distance. ReposCamera later applies the hard clamp.
                        if (camTarget.position.y > maxLatitude)
                        {
                            camTarget.Translate(Vector3.Normalize(camTarget.position - northPole) * moveDistance.magnitude, Space.World);
                        }
                        if (camTarget.position.y < -maxLatitude)
                        {
                            camTarget.Translate(Vector3.Normalize(camTarget.position - southPole) * moveDistance.magnitude, Space.World);
                        }

                    } 
                } else
                {
                    // Inside mode moves the target by half the gap between the grabbed point and
                    // the current hit each frame, so the gap shrinks geometrically. For example, a
                    // 100 unit gap gives a 50 unit move, then about 25, and so on.
                    moveDistance = (moveToWorldPos - mouseWorldPos) * 0.5f;
                    camTarget.Translate(moveDistance, Space.World);
                    if (camTarget.position.y > maxLatitude)
                    {
                        camTarget.Translate(Vector3.Normalize(camTarget.position - northPole) * moveDistance.magnitude, Space.World);
                        // Re-grabs after the pole push so the grab point matches the shifted view.
                        moveToWorldPos = RaycastScreenPoint(Input.mousePosition);
                    }
                    if (camTarget.position.y < -maxLatitude)
                    {
                        camTarget.Translate(Vector3.Normalize(camTarget.position - southPole) * moveDistance.magnitude, Space.World);
                        moveToWorldPos = RaycastScreenPoint(Input.mousePosition);
                    }
                }
            }
            lastMouseCoord = Input.mousePosition;
        }

        void EdgeScroll()
        {
            if (!Settings.instance.gameSettings.edgeScroll)
            {
                return;
            }
            if (MouseOverUI.IsMouseOverUI())
            {
                return;
            }

            // The band width comes from screen width and is used for all four edges. For example,
            // a 1920 px screen with edgeDist 0.02 gives a 38.4 px band at the top and bottom as
            // well.
            float edgeDist = Screen.width * edgeScroll.edgeDist;
            Settings.GameSettings settings = Settings.instance.gameSettings;
            if (Input.mousePosition.y > (Screen.height - edgeDist))
            {
                // Pan speed scales with camera distance (-local z), so zoomed-out views cover more
                // world units per second. Movement follows the camera's up and right axes.
                camTarget.Translate(orbitCamera.transform.up * Time.deltaTime * settings.WSADspeed * -orbitCamera.transform.localPosition.z, Space.World);
                zoomToWorldPos = Vector3.zero;
                adjustingPos = true;
            }
            if (Input.mousePosition.y < (edgeDist))
            {
                camTarget.Translate(-orbitCamera.transform.up * Time.deltaTime * settings.WSADspeed * -orbitCamera.transform.localPosition.z, Space.World);
                zoomToWorldPos = Vector3.zero;
                adjustingPos = true;
            }
            if (Input.mousePosition.x < (edgeDist))
            {
                camTarget.Translate(-orbitCamera.transform.right * Time.deltaTime * settings.WSADspeed * -orbitCamera.transform.localPosition.z, Space.World);
                zoomToWorldPos = Vector3.zero;
                adjustingPos = true;
            }
            if (Input.mousePosition.x > (Screen.width - edgeDist))
            {
                camTarget.Translate(orbitCamera.transform.right * Time.deltaTime * settings.WSADspeed * -orbitCamera.transform.localPosition.z, Space.World);
                zoomToWorldPos = Vector3.zero;
                adjustingPos = true;
            }
        }

        void MouseZoom()
        {
            adjustingZoom = false;
            if (techPanel.activeSelf)
            {
                return;
            }

            if (ListsMenu.mouseOverScroll)
            {
                return;
            }
            // Each scroll tick anchors the zoom at the sphere point under the cursor and records
            // the screen position for the anchoring pass below.
            if (Input.mouseScrollDelta.y != 0)
            {
                SatView.zoomChanged = true;
                float scrollMultiplier = 1f;

                zoomToWorldPos = RaycastScreenPoint(Input.mousePosition);
                zoomStartedSrceen = Input.mousePosition;

                if (Settings.instance.gameSettings.invertZoom)
                {
                    scrollMultiplier = -1f;
                }
                // With invertZoom off, scrolling down raises the level and scrolling up lowers it,
                // kept within 0 and zoomLevels.Length-1.
                if (Input.mouseScrollDelta.y * scrollMultiplier < 0)
                {
                    if(zoomLevel<zoomLevels.Length-1)
                    {
                        zoomLevel++;
                    }
                } 
                if (Input.mouseScrollDelta.y * scrollMultiplier > 0)
                {
                    if (zoomLevel > 0)
                    {
                        zoomLevel--;
                        // On arriving at level 0, the zoom is refused and held at 1 while
                        // startGame is active. Otherwise the ground is prepared at the grid point
                        // under the cursor, or at the screen centre when zoomToCursor is off or
                        // the cursor misses. If both miss, nothing is prepared.
                        if (zoomLevel == 0)
                        {
                            if (startGame.gameObject.activeSelf)
                            {
                                zoomLevel = 1;
                                return;
                            }
                            Point mousePoint = RaycastMouseToPoint();
                            if (!Settings.instance.gameSettings.zoomToCursor || mousePoint == null)
                            {
                                mousePoint = RaycastScreenCenter();
                            }
                            if (mousePoint != null)
                            {
                                Ground.instance.Prepare(mousePoint);
                                RectTransformRearranger.redraw = true;
                            }
                        }
                    }
                }
            }

            // The step per frame is zoomSpeed·350·dt·sqrt(diff·0.001), and it snaps once diff is
            // within 1.25 times the base step. For example, zoomSpeed 1 and dt 0.016 give a base
            // of 5.6. A diff of 1000 then steps 5.6, a diff of 100 steps about 1.77, and the
            // camera snaps once diff is at most 7.
            float curLocZ = -orbitCamera.transform.localPosition.z;
            float speed = Settings.instance.gameSettings.zoomSpeed * 350f * Time.deltaTime * 1.25f;
            float diff = Mathf.Abs(curLocZ - zoomLevels[zoomLevel]);
            if (diff > speed)
            {
                if (curLocZ > zoomLevels[zoomLevel])
                {
                    curLocZ -= Settings.instance.gameSettings.zoomSpeed * 350f * Time.deltaTime * Mathf.Sqrt(diff* 0.001f); 
                    adjustingZoom = true;
                } else
                {
                    curLocZ += Settings.instance.gameSettings.zoomSpeed * 350f * Time.deltaTime * Mathf.Sqrt(diff * 0.001f);
                    adjustingZoom = true;
                }
                orbitCamera.transform.localPosition = new Vector3(0f, 0f, -curLocZ);
            } else
            {
                // The snap puts the camera at the exact distance. At level 0 this also switches to
                // the ground view and returns, skipping the anchoring pass.
                orbitCamera.transform.localPosition = new Vector3(0f, 0f, -zoomLevels[zoomLevel]);
                if (zoomLevel == 0 && -orbitCamera.transform.localPosition.z == zoomLevels[0])
                {
                    GameManager.instance.gameView = GameManager.GameView.ground;
                    return;
                }
            }

            // The screen point where the scroll happened is raycast again, and the target moves
            // 75% of the way from what is now under it toward the anchored point. This keeps that
            // spot under the cursor while the distance changes. A miss cancels the anchor.
            if(Settings.instance.gameSettings.zoomToCursor && zoomToWorldPos != Vector3.zero)
            {
                Vector3 curWorldPos = RaycastScreenPoint(zoomStartedSrceen); 
                if(curWorldPos == Vector3.zero)
                {
                    zoomToWorldPos = Vector3.zero;
                    return;
                }
                Vector3 moveDistance = (zoomToWorldPos - curWorldPos) * 0.75f; 
                camTarget.Translate(moveDistance, Space.World);
                // Repositions at once so the next frame's raycast sees the updated pose. The
                // anchor is released once the correction drops below 1 unit.
                ReposCamera();
                if (moveDistance.magnitude < 1f)
                {
                    zoomToWorldPos = Vector3.zero;
                }
            }
        }

        /// <summary>
        /// Sets the target level to 0. While in orbital view, MouseZoom then animates to
        /// zoomLevels[0] and switches to the ground view on arrival.
        /// </summary>
        public void ZoomOnPoint(Point point)
        {
            zoomLevel = 0;
            Ground.instance.Prepare(point);
        }

        /// <summary>
        /// Puts the camera at the level-0 distance while targeting level 1, so the zoom animation
        /// plays outward. The point's surface position becomes the pending zoom anchor.
        /// </summary>
        public void JustZoomedOut(Point point)
        {
            orbitCamera.transform.localPosition = new Vector3(0f, 0f, -zoomLevels[0]);
            zoomLevel = 1;
            zoomToWorldPos = PointToSurfaceVec(point); 
            SatView.zoomChanged = true;
            SatView.instance.ShowImmediate();
        }

        void TestMouse()
        {
            if (!testMouse)
            {
                return;
            }
            Point mousePoint = RaycastMouseToPoint();
            if (mousePoint != null)
            {
                Vector3 worldPoint = PointToSurfaceVec(mousePoint);
                DebugInfo.instance.ShowInfo(GameManager.instance.grid.GetBiome(mousePoint).ToString());
            }
        }

        /// <summary>
        /// Clamps y to ±maxLatitude, turns the target toward -normalize(position) so it faces the
        /// globe centre, then rescales the local position to length earthDiameter. Because the
        /// clamp runs before the rescale, y can shift slightly afterwards.
        /// </summary>
        void ReposCamera()
        {
            if(camTarget.position.y > maxLatitude)
            {
                camTarget.position = new Vector3(camTarget.position.x, maxLatitude, camTarget.position.z);
            }
            if (camTarget.position.y < -maxLatitude)
            {
                camTarget.position = new Vector3(camTarget.position.x, -maxLatitude, camTarget.position.z);
            }
            camTarget.LookAt(-Vector3.Normalize(camTarget.position), Vector3.up);
            camTarget.localPosition = Vector3.Normalize(camTarget.localPosition) * Grid.instance.earthDiameter;
        }

        /// <summary>
        /// Same panning as edge scroll, driven by the configured keys. adjustingPos ends true only
        /// if a key moved the target this frame.
        /// </summary>
        void DoKeys()
        {
            adjustingPos = false;
            if (techPanel.activeSelf)
            {
                return;
            }

            Settings.GameSettings gsettings = Settings.instance.gameSettings;

            if (Input.GetKey(Settings.instance.gameSettings.keyUp))
            {
                camTarget.Translate(orbitCamera.transform.up * Time.deltaTime * gsettings.WSADspeed * -orbitCamera.transform.localPosition.z, Space.World);
                zoomToWorldPos = Vector3.zero;
                adjustingPos = true;
            }
            if (Input.GetKey(Settings.instance.gameSettings.keyDown))
            {
                camTarget.Translate(-orbitCamera.transform.up * Time.deltaTime * gsettings.WSADspeed * -orbitCamera.transform.localPosition.z, Space.World);
                zoomToWorldPos = Vector3.zero;
                adjustingPos = true;
            }
            if (Input.GetKey(Settings.instance.gameSettings.keyLeft))
            {
                camTarget.Translate(-orbitCamera.transform.right * Time.deltaTime * gsettings.WSADspeed * -orbitCamera.transform.localPosition.z, Space.World);
                zoomToWorldPos = Vector3.zero;
                adjustingPos = true;
            }
            if (Input.GetKey(Settings.instance.gameSettings.keyRight))
            {
                camTarget.Translate(orbitCamera.transform.right * Time.deltaTime * gsettings.WSADspeed * -orbitCamera.transform.localPosition.z, Space.World);
                zoomToWorldPos = Vector3.zero;
                adjustingPos = true;
            }
        }

        /// <summary>
        /// Converts a sphere hit into a grid Point from the angles of a look rotation toward the
        /// hit, and returns null on a miss.
        /// </summary>
        public Point RaycastMouseToPoint()
        {
            if (Physics.Raycast(orbitCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 25000f, earthSphereLayer))
            {
                Quaternion lookat = Quaternion.LookRotation(Vector3.Normalize(hit.point), Vector3.up);
                Vector3 angles = lookat.eulerAngles;
                // Longitude comes from yaw, wrapped into 0..360. For example, yaw 90 gives
                // rotation 90 and x = width/4.
                float rotation = 180 - angles.y;
                if (rotation < 0)
                {
                    rotation = 360 + rotation;
                }
                int x = Mathf.Clamp(Mathf.FloorToInt(rotation / 360 * Grid.instance.earthMap.width), 0, Grid.instance.earthMap.width);
                float yangle = angles.x;
                // Pitch lies in 0..90 below the horizon and 270..360 above it. It is compressed by
                // polarSqeez2 around 90. For example, pitch 10 gives 90-6 = 84, pitch 350 gives
                // 96, and y = yangle/180·height.
                if (yangle < 90)
                {
                    yangle = 90 - yangle * polarSqeez2;
                }
                if (yangle > 270)
                {
                    yangle = 90 + (360 - yangle) * polarSqeez2;
                }
                int y = Mathf.FloorToInt(yangle / 180 * Grid.instance.earthMap.height);
                y = Mathf.Clamp(y, 0, Grid.instance.earthMap.height);
                return new Point(x, y);
            }
            return null;
        }

        Point RaycastScreenCenter()
        {
            // Uses the mesh layer because Unity fills textureCoord only for mesh colliders. The UV
            // scales directly into map cells.
            if (Physics.Raycast(orbitCamera.ScreenPointToRay(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f)), out RaycastHit hit, 50000f, earthMeshLayer))
            {
                int x = Mathf.FloorToInt(hit.textureCoord.x * Grid.instance.earthMap.width);
                int y = Mathf.FloorToInt(hit.textureCoord.y * Grid.instance.earthMap.height);
                return new Point(x, y);
            }
            return null;
        }

        Vector3 RaycastCamera()
        {
            if (Physics.Raycast(orbitCamera.transform.position, orbitCamera.transform.forward, out RaycastHit hit, 25000f, earthSphereLayer))
            {
                return hit.point;
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Returns Vector3.zero on a miss. Callers use that as the no-hit marker.
        /// </summary>
        Vector3 RaycastScreenPoint(Vector2 screenPoint)
        {
            if (Physics.Raycast(orbitCamera.ScreenPointToRay(screenPoint), out RaycastHit hit, 25000f, earthSphereLayer))
            {
                return hit.point;
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Reuses the shared rotator: it is reset, yawed by (1-x)·360+180, then pitched by
        /// ((1-y)-0.5)·polarSqeez. The position of rotatorResult[level] is read after the rotation.
        /// For example, the map centre (x=0.5, y=0.5) gives yaw 360 and pitch 0. A null point
        /// returns zero.
        /// </summary>
        public Vector3 PointToSurfaceVec(Point point, int level = 0)
        {
            if(point == null)
            {
                return Vector3.zero;
            }
            float x = (float)point.x / Grid.instance.earthMap.width; // 0.5 center
            float y = (float)point.y / Grid.instance.earthMap.height;
            rotator.rotation = Quaternion.identity;
            rotator.Rotate(0, (1 - x) * 360 + 180, 0);
            rotator.Rotate(((1 - y) - 0.5f) * polarSqeez, 0, 0);
            return rotatorResult[level].position;
        }

        public void PositionCameraOnPoint(Point point)
        {
            camTarget.position = PointToSurfaceVec(point);
            ReposCamera();
        }

        /// <summary>
        /// polarSqeez2 is the latitude compression used when reading a point back from a hit.
        /// polarSqeez is the pitch range used when placing a point on the surface.
        /// </summary>
        public float polarSqeez2 = 0.6f;
        public Transform rotator;
        public Transform[] rotatorResult;
        public float polarSqeez = 7f;

        /// <summary>
        /// Runs each time the camera object is enabled, such as when SetOrbitalView turns it on.
        /// </summary>
        private void OnEnable()
        {
            environment.Activate();
        }

        /// <summary>
        /// True when the point is farther from the camera than 75% of earthDiameter plus the camera
        /// distance. Local z is negative, so subtracting it adds the distance. For example, a
        /// diameter of 1000 and z -2000 give a threshold of 2250.
        /// </summary>
        public bool IsOnDarkSide(Vector3 vector)
        {
            return Vector3.Distance(orbitCamera.transform.position, vector) > (Grid.instance.earthDiameter - orbitCamera.transform.localPosition.z) * 0.75f;
        }
    }
}
