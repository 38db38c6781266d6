/*
 * Runs a ground-level map camera. Each frame it projects the mouse onto a flat ground plane and
 * applies keyboard panning, mouse dragging, yaw and stepped zoom. It keeps the view target inside
 * a map that wraps along x, and asks the ground and the spawners to reposition once the target has
 * moved far enough. The rig is nested: camTarget moves over the map, turner yaws, roller pitches,
 * and cam sits at a local height taken from zoomLevels. Scrolling past the last zoom level hands
 * control to the orbital camera, and JustZoomedIn brings it back at the widest level. Several
 * vector fields use Vector3.zero to mean "no position".
 */
using UnityEngine;

namespace Brinetor
{
    public class GroundCamera : MonoBehaviour
    {
        public Transform camTarget;
        public Camera cam;
        public Transform roller;
        public Transform turner;
        /// <summary>
        /// How far camTarget may move from lastRecenter before Update recenters the ground and
        /// repositions the spawners.
        /// </summary>
        public int reposDistance;
        /// <summary>
        /// Pitch in degrees is interpolated between camMinRoll at height zero and camMaxRoll at the
        /// top zoom level's height.
        /// </summary>
        public float camMinRoll = 320;
        public float camMaxRoll = 355;
        public float keyMoveMultiplier;
        /// <summary>
        /// Horizontal plane through the origin; every screen-to-world projection in this class hits
        /// this plane.
        /// </summary>
        Plane groundPlane;
        /// <summary>
        /// World point grabbed when the drag key went down; Vector3.zero means no drag is active.
        /// </summary>
        Vector3 moveToWorldPos = Vector3.zero;
        Vector3 lastRecenter;
        /// <summary>
        /// Limits on z for camTarget, set half a patch in from each edge of the earth map's height.
        /// </summary>
        float upperEdge, lowerEdge;
        public float maxTurn;
        Vector3 lastMousePos;
        Vector3 mouseWorldPos = Vector3.zero;
        /// <summary>
        /// Screen position where the last scroll happened; it is re-projected each frame so cursor
        /// movement during a zoom does not feed back.
        /// </summary>
        Vector3 zoomStartedSrceen;
        /// <summary>
        /// World point to keep under zoomStartedSrceen while zooming; Vector3.zero means no
        /// zoom-to-cursor is pending.
        /// </summary>
        Vector3 zoomToWorldPos = Vector3.zero;
        /// <summary>
        /// Index into zoomLevels. Scrolling out raises it, and the last entry is treated as the
        /// greatest height.
        /// </summary>
        public int zoomLevel;
        public float[] zoomLevels;
        /// <summary>
        /// Seconds during which Update keeps forcing a UI redraw after a zoom step.
        /// </summary>
        float infoBoxDelay =0;
        void Start()
        {
            groundPlane = new Plane(Vector3.up, Vector3.zero);
            lowerEdge = Ground.instance.patch.patchSize * 0.5f;
            upperEdge = Grid.instance.earthMap.height - Ground.instance.patch.patchSize * 0.5f;
        }

        void Update()
        {
            mouseWorldPos = RaycastScreenPoint(Input.mousePosition);
            // Wraps the projected x back into the map width. For example, with mapWidth 1000, x
            // 1010 becomes 10 and x -5 becomes 995. Only one width is added or removed.
            if (mouseWorldPos.x > Grid.mapWidth)
            {
                mouseWorldPos.x = mouseWorldPos.x - Grid.mapWidth;
            }
            if(mouseWorldPos.x < 0)
            {
                mouseWorldPos.x = Grid.mapWidth + mouseWorldPos.x;
            }
            // If a window is opened don't control with mouse basically.
            // WASD will still work.
            if (!UI.instance.AnyMenuWindowOpened())
            {
                MoveKeys();
                MouseMove();
                MouseRotate();
                MouseZoom();
            }
            if(infoBoxDelay > 0)
            {
                infoBoxDelay -= Time.deltaTime;
                RectTransformRearranger.redraw = true;
            }
            
            // Bounds are enforced before the recenter test, so recentering always sees a wrapped
            // and clamped position.
            CheckBounds();
            // The center of the screen must be ~ center of the ground
            if (Vector3.Distance(lastRecenter, camTarget.position) > reposDistance)
            {
                // Check for ground recentering, if so this function will
                // check if buildings or units need repositioning.
                lastRecenter = camTarget.position;
                // lastRecenter is updated first, so the next recentering waits until the target
                // has moved reposDistance again from here.
                Ground.instance.Recenter(Grid.Vec3ToPoint(camTarget.position));
                Ground.instance.environs.Repos(camTarget.position);
                Ground.instance.buildingSpawner.Repos(camTarget.position);
                Ground.instance.unitSpawner.Repos(camTarget.position);
            }
        }
        public Point GetMousePoint()
        {
            return Grid.Vec3ToPoint(mouseWorldPos);
        }
        public Vector3 GetMouseVector()
        {
            return mouseWorldPos;
        }
        public Vector2 GetMouseVector2()
        {
            return new Vector2(mouseWorldPos.x, mouseWorldPos.z);
        }
        /// <summary>
        /// Drag-to-pan. While the key is held, the grabbed world point is pulled toward the cursor
        /// by half the gap each frame. For example, if the grabbed point is (10,0,10) and the mouse
        /// projects to (14,0,10), the target moves by (-2,0,0).
        /// </summary>
        void MouseMove()
        {
            if (Settings.MouseMoveKeyDown())
            {
                moveToWorldPos = RaycastScreenPoint(Input.mousePosition);
                // Starting a drag cancels any pending zoom-to-cursor, so the two translations do
                // not fight.
                zoomToWorldPos = Vector3.zero;
            }
            if (Settings.MouseMoveKeyUp())
            {
                moveToWorldPos = Vector3.zero;
            }
            // A zero grab point or a zero mouse projection means a ray missed the plane, so no pan
            // is applied.
            if (moveToWorldPos == Vector3.zero)
            {
                return;
            }
            if (mouseWorldPos == Vector3.zero)
            {
                return;
            }
            // Drags with left Shift or left Control held are left to other handlers.
            if (Settings.MouseMoveKeyPressed() && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.LeftControl))
            {
                // The world position should stay under mouse.
                Vector3 translate = (moveToWorldPos - mouseWorldPos) * 0.5f;
                camTarget.Translate(translate, Space.World);
                RectTransformRearranger.redraw = true;
            }
        }
        /// <summary>
        /// Yaw is kept within a band around 180 degrees. The band narrows as the camera rises:
        /// clampTurn = maxTurn * (1 - height / (last level - first level)). For example, with
        /// maxTurn 30, levels 5 to 65 and height 30, the result is 15, so yaw stays within 165 to
        /// 195.
        /// </summary>
        void MouseRotate()
        {
            float turn;
            if (Input.GetKey(Settings.instance.gameSettings.keyRotateLeft))
            {
                turn = turner.localRotation.eulerAngles.y + Time.deltaTime * Settings.instance.gameSettings.groundTurnSpeed;
                RectTransformRearranger.redraw = true;
            }
            else if (Input.GetKey(Settings.instance.gameSettings.keyRotateRight))
            {
                turn = turner.localRotation.eulerAngles.y - Time.deltaTime * Settings.instance.gameSettings.groundTurnSpeed;
                RectTransformRearranger.redraw = true;
            }
            else
            {
                // With no rotate key held, the current yaw is still re-clamped below, so it
                // tightens when the height changes.
                turn = turner.localRotation.eulerAngles.y;
            }
            float clampTurn;
            // At the outermost zoom level the band collapses and yaw is forced to exactly 180.
            if(zoomLevel == zoomLevels.Length -1)
            {
                clampTurn = 0;
            }
            else
            {
                clampTurn = maxTurn - maxTurn * (cam.transform.position.y / (zoomLevels[zoomLevels.Length - 1] - zoomLevels[0]));
            }
            turn = Mathf.Clamp(turn, 180 - clampTurn, 180 + clampTurn);
            // Don't allow turning when close to ground.
            if(zoomLevel > 4)
            {
                turn = 180;
            }
            // Only turn if needed.
            if (Mathf.Abs(turn) > 1)
            {
                turner.localRotation = Quaternion.Euler(0, turn, 0);
                
            }

            lastMousePos = Input.mousePosition;
        }
        /// <summary>
        /// The scroll wheel moves zoomLevel one step. The camera height then eases toward
        /// zoomLevels[zoomLevel], stepping by zoomSpeed * deltaTime * sqrt(gap) and snapping once
        /// the gap is within zoomError. Pitch follows the height each frame.
        /// </summary>
        void MouseZoom()
        {
            if (ListsMenu.mouseOverScroll)
            {
                return;
            }
            // To prevent the zoom level changing when mouse over a dinamycally changing UI element
            // don't allow zooming.
            if (MouseOverUI.IsMouseOverUI())
            {
                return;
            }
            if (Input.mouseScrollDelta.y != 0)
            {
                RectTransformRearranger.redraw = true;
                infoBoxDelay = 1;
                // The world position to zoom to.
                zoomToWorldPos = RaycastScreenPoint(Input.mousePosition);
                // If the mouse changes position while zooming, there's feedback,
                // to prevent this when in update the  mouse has changed uses this point.
                zoomStartedSrceen = Input.mousePosition;
                float invert = 1;
                if (Settings.instance.gameSettings.invertZoom)
                {
                    invert = -1;
                }
                // invert flips the wheel direction. A negative effective scroll zooms out, which
                // means a higher level index.
                if (Input.mouseScrollDelta.y * invert < 0)
                {
                    zoomLevel += 1;
                    // Stepping past the last level switches to the orbital view at the zoom point
                    // and empties both spawners. It returns before the clamp below.
                    if (zoomLevel >= zoomLevels.Length)
                    {
                        GameManager.instance.orbitalCamera.JustZoomedOut(Grid.Vec3ToPoint(zoomToWorldPos));
                        GameManager.instance.gameView = GameManager.GameView.orbital;
                        Ground.instance.buildingSpawner.Clear();
                        Ground.instance.unitSpawner.Clear();
                        return;
                    }
                }
                if (Input.mouseScrollDelta.y * invert > 0)
                {
                    if (zoomLevel > 0)
                    {
                        zoomLevel -= 1;
                    }
                }
            }
            float currentZoom = cam.transform.localPosition.y;
            // Snap tolerance. For example, zoomSpeed 10 and deltaTime 0.02 give 0.25, while a gap
            // of 16 gives a step of 10*0.02*4 = 0.8.
            float zoomError = Settings.instance.gameSettings.zoomSpeed * Time.deltaTime * 1.25f;
            if (zoomLevel > zoomLevels.Length -1)
            {
                zoomLevel = zoomLevels.Length - 1;
            }
            float delta = Mathf.Abs(currentZoom - zoomLevels[zoomLevel]);

            if(delta > zoomError)
            {
                if (currentZoom > zoomLevels[zoomLevel])
                {
                    currentZoom -= Settings.instance.gameSettings.zoomSpeed * Time.deltaTime * Mathf.Sqrt(delta);
                }
                else
                {
                    currentZoom += Settings.instance.gameSettings.zoomSpeed * Time.deltaTime * Mathf.Sqrt(delta);
                }
                cam.transform.localPosition = new Vector3(0, currentZoom, 0);
                // Rotation
                roller.localRotation = Quaternion.Euler(camMinRoll + (camMaxRoll - camMinRoll) * (currentZoom / (zoomLevels[zoomLevels.Length - 1])), 0, 0);
                RectTransformRearranger.redraw = true;
                infoBoxDelay = 1;
            }
            else
            {
                cam.transform.localPosition = new Vector3(0, zoomLevels[zoomLevel], 0);
                roller.localRotation = Quaternion.Euler(camMinRoll + (camMaxRoll - camMinRoll) * (zoomLevels[zoomLevel] / (zoomLevels[zoomLevels.Length - 1])), 0, 0);
            }
            
            // Moves the target by three quarters of the drift between the stored world point and
            // where the stored screen point now lands, so the point under the cursor stays put
            // while the height changes. Tracking stops once both the drift and the height gap are
            // small.
            if (Settings.instance.gameSettings.zoomToCursor && zoomToWorldPos != Vector3.zero)
            {
                Vector3 newRayWPos = RaycastScreenPoint(zoomStartedSrceen);
                // A miss on the plane abandons zoom-to-cursor entirely.
                if(newRayWPos == Vector3.zero)
                {
                    zoomToWorldPos = Vector3.zero;
                    return;
                }
                Vector3 translate = (zoomToWorldPos - newRayWPos) * 0.75f;
                camTarget.Translate(translate, Space.World);
                if (translate.magnitude < 0.1f && delta < zoomError)
                {
                    zoomToWorldPos = Vector3.zero;
                }
            }
        }
        /// <summary>
        /// Each key is tested on its own, so two held keys combine into a diagonal pan.
        /// </summary>
        void MoveKeys()
        {
            if (Input.GetKey(Settings.instance.gameSettings.keyUp))
            {
                MoveCamUp();
            }
            if (Input.GetKey(Settings.instance.gameSettings.keyDown))
            {
                MoveCamDown();
            }
            if (Input.GetKey(Settings.instance.gameSettings.keyLeft))
            {
                MoveCamLeft();
            }
            if (Input.GetKey(Settings.instance.gameSettings.keyRight))
            {
                MoveCamRight();
            }
        }
        /// <summary>
        /// Pans along turner's facing, so the motion follows the current yaw. Clearing
        /// zoomToWorldPos stops an unfinished zoom-to-cursor from pulling the view back.
        /// </summary>
        public void MoveCamUp()
        {
            camTarget.Translate(turner.forward * MoveDist(), Space.World);
            zoomToWorldPos = Vector3.zero;
            RectTransformRearranger.redraw = true;
        }
        public void MoveCamDown()
        {
            camTarget.Translate(-turner.forward * MoveDist(), Space.World);
            zoomToWorldPos = Vector3.zero;
            RectTransformRearranger.redraw = true;
        }
        public void MoveCamLeft()
        {
            camTarget.Translate(-turner.right * MoveDist(), Space.World);
            zoomToWorldPos = Vector3.zero;
            RectTransformRearranger.redraw = true;
        }
        public void MoveCamRight()
        {
            camTarget.Translate(turner.right * MoveDist(), Space.World);
            zoomToWorldPos = Vector3.zero;
            RectTransformRearranger.redraw = true;
        }

        /// <summary>
        /// Speed grows with camera height. For example, at height 20 the factor is 20*0.2+1 = 5,
        /// five times the speed at ground level.
        /// </summary>
        float MoveDist()
        {
            return Time.deltaTime * Settings.instance.gameSettings.WSADspeed * keyMoveMultiplier * (cam.transform.position.y * 0.2f + 1);
        }

        /// <summary>
        /// Wraps x by one map width and clamps z between lowerEdge and upperEdge, writing the
        /// position back only when it changed.
        /// </summary>
        void CheckBounds()
        {
            Vector3 newPos = camTarget.position;
            if (newPos.x > Grid.mapWidth)
            {
                newPos.x -= Grid.mapWidth;
                camTarget.position = newPos;
            }
            if (newPos.x < 0)
            {
                newPos.x += Grid.mapWidth;
                camTarget.position = newPos;
            }
            if (newPos.z < lowerEdge)
            {
                newPos.z = lowerEdge;
                camTarget.position = newPos;
            }
            if (newPos.z > upperEdge)
            {
                newPos.z = upperEdge;
                camTarget.position = newPos;
            }
        }
        public bool OnScreen(Vector3 vec)
        {
            Vector3 screenPos = cam.WorldToScreenPoint(vec);
            // A negative z means the point is behind the camera, where screen coordinates would be
            // mirrored.
            if (screenPos.z < 0)
            {
                return false;
            }
            var area = new Rect(0f, 0f, Screen.width, Screen.height);
            return area.Contains(screenPos);
        }
        /// <summary>
        /// Projects a screen point onto groundPlane. It returns Vector3.zero when the ray does not
        /// hit the plane, for example when it points away from it.
        /// </summary>
        public Vector3 RaycastScreenPoint(Vector2 screenPoint)
        {
            Ray ray = cam.ScreenPointToRay(screenPoint);
            if (groundPlane.Raycast(ray, out float dist))
            {
                return ray.GetPoint(dist);
            }
            return Vector3.zero;
        }
        /// <summary>
        /// Entry point when returning from the orbital view. It sets the outermost zoom level and
        /// pitch, and places the rig over the given point.
        /// </summary>
        public void JustZoomedIn(Point onPoint)
        {
            transform.position = Grid.PointToVec3(onPoint);
            roller.localRotation = Quaternion.Euler(camMaxRoll, 0, 0);
            cam.transform.localPosition = new Vector3(0, zoomLevels[zoomLevels.Length - 1], 0);
            // Placing lastRecenter 1000 units below the plane makes the next Update's distance
            // test see a gap of at least that size.
            lastRecenter = new Vector3(0, -1000, 0);
            zoomLevel = zoomLevels.Length - 1;
            // This will be the zoom point, kept under the mouse as MouseZoom keeps it.
            zoomToWorldPos = transform.position;
            zoomStartedSrceen = Input.mousePosition;
        }
        public Point ScreenCenter()
        {
            // The view centre projected to a grid point. On a miss this becomes the point for the
            // origin.
            return Grid.Vec3ToPoint(RaycastScreenPoint(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f)));
        }
    }
}
