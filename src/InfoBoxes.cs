/*
 * Manages the info boxes shown over buildings in the ground view. A settings key, or a direct call
 * to SwitchShowing, turns them on or off: on requests a pooled InfoBox for each building that
 * wants one, off returns them to the pool. In ground view, UpdateGround works only when the static
 * RectTransformRearranger.redraw flag is set, and it clears the flag first. It then projects each
 * building's ground point through groundCamera into canvas coordinates, shows boxes that are on
 * screen, in front of the camera and accepted by ShowMe, and hides the rest. The visible boxes go
 * to the rearranger.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class InfoBoxes : MonoBehaviour
    {
        public static InfoBoxes instance;
        public ObjectPool pool;
        public Transform master;

        public Camera groundCamera;
        public Camera orbitCamera;
        public RectTransform canvasRect;

        public Sprite spriteOn;
        public Sprite spriteOff;
        public Image overlayImg;

        public bool showing = true;
        List<InfoBox> activeBoxes = new List<InfoBox>();
        public RectTransformRearranger rearranger;
        public Vector2 offsetFromBuilding;

        void Start()
        {
            instance = this;
        }

        void Update()
        {
            // The toggle key is ignored while any menu window is open.
            if (Input.GetKeyUp(Settings.instance.gameSettings.keyInfoBoxes) && !UI.instance.AnyMenuWindowOpened())
            {
                SwitchShowing();
            }

            if (GameManager.instance.gameView == GameManager.GameView.ground)
                UpdateGround();
        }

        public void HideAll()
        {
            pool.ReturnAll(master);
        }

        void UpdateGround()
        {
            // Frames without the flag skip all projection; SwitchShowing sets it.
            if (!RectTransformRearranger.redraw)
                return;

            RectTransformRearranger.redraw = false;

            // The list is rebuilt from scratch on each redraw, so it holds only the boxes made
            // visible in this pass.
            activeBoxes.Clear();

            foreach (BuildingObject item in Ground.instance.buildingSpawner.spawned.Values)
            {
                if (item.building.ShowInfoBox())
                {
                    if (item.infoBox != null)
                    {
                        Vector3 pos = item.transform.position;
                        // Projects the point at ground height beneath the building, not the
                        // object's own height.
                        pos.y = 0;
                        Vector3 screenPoint = groundCamera.WorldToScreenPoint(pos);
                        // A negative z means the point is behind the camera; the viewport test
                        // alone can accept such points, so this check is also needed.
                        bool behindCamera = screenPoint.z < 0;
                        Vector3 viewport = groundCamera.WorldToViewportPoint(pos); ;
                        // The strict bounds reject points exactly on the screen edge.
                        if (viewport.x > 0 && viewport.x < 1 && viewport.y > 0 && viewport.y < 1 && !behindCamera && item.infoBox.ShowMe())
                        {
                            if (!item.infoBox.showing)
                            {
                                item.infoBox.gameObject.SetActive(true);
                                item.infoBox.showing = true;
                            }
                            Vector2 center2 = screenPoint;
                            Vector2 result;
                            // A null camera maps the screen point as for a screen-space overlay
                            // canvas.
                            RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRect, center2, null, out result);

                            // Walls without cannons sit directly on the point with no connector
                            // line; the others are shifted by offsetFromBuilding and show the
                            // line.
                            if (item.building.GetBlueprint().functionWall && !item.building.GetBlueprint().functionCannon)
                            {
                                item.infoBox.rectTransform.anchoredPosition = result;
                                if (item.infoBox.activeLine)
                                {
                                    item.infoBox.line.gameObject.SetActive(false);
                                    item.infoBox.activeLine = false;
                                }
                            }
                            else
                            {
                                if (!item.infoBox.activeLine)
                                {
                                    item.infoBox.line.gameObject.SetActive(true);
                                    item.infoBox.activeLine = true;
                                }

                                item.infoBox.rectTransform.anchoredPosition = result + offsetFromBuilding;
                            }
                            activeBoxes.Add(item.infoBox);
                        }
                        else
                        {
                            if (item.infoBox.showing)
                            {
                                item.infoBox.gameObject.SetActive(false);
                                item.infoBox.showing = false;
                            }
                        }
                    }
                }
                else
                {
                    if (item.infoBox != null)
                    {
                        if (item.infoBox.showing)
                        {
                            item.infoBox.gameObject.SetActive(false);
                            item.infoBox.showing = false;
                        }
                    }
                }
            }

            rearranger.Rearrange(activeBoxes, groundCamera);
        }

        /// <summary>
        /// Forces a redraw on the next ground update and swaps the overlay sprite to match the new
        /// state.
        /// </summary>
        public void SwitchShowing()
        {
            RectTransformRearranger.redraw = true;
            showing = !showing;
            if (showing)
            {
                overlayImg.sprite = spriteOn;
            }
            else
            {
                overlayImg.sprite = spriteOff;
            }

            foreach (BuildingObject item in Ground.instance.buildingSpawner.spawned.Values)
            {
                if (showing)
                {
                    if (item.building.ShowInfoBox())
                    {
                        // Buildings whose ShowInfoBox is false get no box, and UpdateGround skips
                        // them.
                        item.infoBox = pool.Request(master).GetComponent<InfoBox>();
                        item.infoBox.building = item.building;
                    }
                }
                else
                {
                    if (item.infoBox != null)
                    {
                        pool.Return(item.infoBox.gameObject);
                        item.infoBox = null;
                    }
                }
            }
        }
    }
}
