/*
 * Each frame this behaviour turns a simulated unit into a moving, animated body. Update first
 * derives a world target from the unit's current action, through WorldPos and overrides for
 * workplace slots, hospital beds, vehicle seats and hidden shuttle crew. It then turns and
 * accelerates the transform toward that target, attaches carried boxes and weapons to body
 * anchors, sets the hover height for air units and picks an Animator state through DoAnimations
 * and AnimatorSet. OnTriggerStay runs during physics and sets the steering and blockedDestination
 * flags, which the next Update reads and then clears. The dontChangeAnim lock is shared between
 * the animation choice and weapon stowing.
 */
using UnityEngine;

namespace Brinetor
{
    public class UnitObjectMove : MonoBehaviour
    {
        /// <summary>
        /// Turn rate in degrees per second; it is always multiplied by SimManager.DeltaTime, so one
        /// frame of 0.02 s turns the unit 4 degrees.
        /// </summary>
        public static float rotationSpeed = 200f;

        /// <summary>
        /// Child transform whose local Y is set to flyOver for air units, so only the visual lifts
        /// while this transform stays on the ground plane.
        /// </summary>
        public Transform flyObject;
        public UnitObject unitObject;
        /// <summary>
        /// Current forward speed in world units per second. Update ramps it toward a target speed,
        /// OnTriggerStay changes it while avoiding obstacles, and it is capped at twice the
        /// blueprint speed before translating.
        /// </summary>
        float speed;
        public Animator animator;

        /// <summary>
        /// Pooled mat box shown while the unit carries any mats; it is null when the unit carries
        /// nothing and goes back to matBoxPool when the mats are gone.
        /// </summary>
        public GameObject box;
        public Transform boxHolder;

        public Collider triggerCollider;

        /// <summary>
        /// Offsets in boxHolder space, applied only to persons: a backpack position when the unit
        /// has backpack equipment, otherwise a hand position, with boxScale in both cases.
        /// </summary>
        public static Vector3 boxLocalPos = new Vector3(0.0013f, 0.0156f, 0.05778f);
        public static Vector3 backpackLocalPos = new Vector3(0.0000f, 0.0322f, -0.0447f);
        public static Vector3 boxScale = new Vector3(0.6f, 0.6f, 0.6f);

        public static Vector3 shoulderLocalPos = new Vector3(-0.0184f, 0.0000f, 0.0000f);

        bool activeBox;

        /// <summary>
        /// Rebuilt at the transform in each steering Update. frontal has the forward normal, so
        /// GetSide is true for points ahead; sagital has the right normal, so a positive distance
        /// means the point lies to the right. OnTriggerStay reuses the planes from the last Update.
        /// </summary>
        Plane frontal;
        Plane sagital;
        /// <summary>
        /// Sagital plane rebuilt after a turn step, used to detect that the target has crossed to
        /// the other side, which means the step overshot.
        /// </summary>
        Plane newSagital;

        Vector3 target;
        /// <summary>
        /// Per-unit random offset in [0.25, 0.75] on X and Z, fixed at Awake, so units sharing a
        /// tile spread inside it instead of stacking on one point.
        /// </summary>
        Vector3 targetVariation;

        /// <summary>
        /// Compared each frame with the patch's edge situation; a change snaps the transform to the
        /// new target.
        /// </summary>
        public Patch.EdgeSituation lastEdgeSituation;

        /// <summary>
        /// Current hover height; it moves toward the biome or building height by DeltaTime per
        /// frame.
        /// </summary>
        float flyOver;
        /// <summary>
        /// Written to the underline's rotation each Update, so the underline keeps this rotation
        /// however the body turns.
        /// </summary>
        public Quaternion hBarRot;

        /// <summary>
        /// Set by OnTriggerStay while avoiding a non-unit obstacle; it suppresses the normal
        /// steering for one Update, which then clears it.
        /// </summary>
        bool steering;
        /// <summary>
        /// Set by OnTriggerStay when an idle unit is pushed within 0.5 of its target; it stops
        /// steering for one Update, which then clears it.
        /// </summary>
        bool blockedDestination;

        /// <summary>
        /// Counts OnTriggerStay callbacks up and Updates down. Once it reaches triggerLimit the
        /// trigger collider is disabled, so no more callbacks arrive and the count drains by one
        /// per frame until the collider is enabled again.
        /// </summary>
        int triggers;
        static float steerRotationSpeed = 400f;
        static int triggerLimit = 8;

        /// <summary>
        /// Speed actually applied to the transform this frame, and 0 when the unit did not
        /// translate. DoAnimations uses it to choose between running and idle states and to scale
        /// playback.
        /// </summary>
        float realAnimSpeed;

        /// <summary>
        /// Animation states that AnimatorSet maps to the integer "animIndex" parameter; unknown has
        /// no index and only serves to force the next write.
        /// </summary>
        enum AnimType
        {
            unknown,
            stand,
            run,
            runWithBox,
            work,
            melee,
            die,
            shootArrow,
            lieInBed,
            fireRifle,
            launchGranade
        }
        /// <summary>
        /// Last state sent to the Animator; AnimatorSet skips the write when the requested state is
        /// the same.
        /// </summary>
        AnimType lastAnim;
        /// <summary>
        /// Seconds left on the animation lock: 3 after melee and 1 after a ranged shot. While it is
        /// positive, AnimatorSet ignores requests and weapons are not stowed. It counts down only
        /// inside AnimatorSet calls.
        /// </summary>
        float dontChangeAnim;

        void Awake()
        {
            targetVariation = new Vector3(Random.Range(0.25f, 0.75f), 0f, Random.Range(0.25f, 0.75f));
        }

        /// <summary>
        /// Runs the whole per-frame pipeline in a fixed order: target, overrides, steering, carried
        /// box, weapons, translation, hover, animation and the trigger counter. The early returns
        /// (no unit, die, hidden shuttle crew, zero target) skip every later step.
        /// </summary>
        void Update()
        {
            // The object can outlive its simulated unit; with no unit there is nothing to follow.
            if (unitObject.unit == null)
            {
                return;
            }

            //correct X pos at the edge, so the patch of land above the ocean follows the sphere, and not cut straight
            Vector3 correctionX = Ground.instance.patch.EdgeSituationAddVector(unitObject.unit.worldX);
            // Base target: the action-derived position plus the edge correction. Later branches
            // may replace it with a workplace slot, a bed or a vehicle seat.
            target = WorldPos(targetVariation) + correctionX;
            //jump transform position on edge situation change
            if (Ground.instance.patch.edgeSituation != lastEdgeSituation)
            {
                lastEdgeSituation = Ground.instance.patch.edgeSituation;
                // The correction vector changes in one step when the edge situation changes, so
                // the transform jumps to the new target instead of walking across the gap.
                transform.position = target;
            }

            Action action = null;
            if (unitObject.unit.actions.Count > 0)
            {
                // Only the head of the queue drives the visuals; action stays null when the queue
                // is empty.
                action = unitObject.unit.actions[0];
            }

            Building workplace = unitObject.unit.GetWorkplace();
            if (workplace != null)
            {
                // On its workplace tile, idle or doing one of these work or fight actions, the
                // unit goes to the building's work position slot that matches its worker index.
                if (unitObject.unit.point == workplace.point
                    && (action == null
                        || action.type == Action.Type.work
                        || action.type == Action.Type.fightRanged
                        || action.type == Action.Type.fightGiant
                        || action.type == Action.Type.fireCannon))
                {
                    BuildingObject buildingObject = Ground.instance.buildingSpawner.GetBuildingObject(workplace);
                    if (buildingObject != null)
                    {
                        int i = workplace.WorkerIndex(unitObject.unit);
                        // A worker index of -1, or one past the number of slots, keeps the
                        // action-derived target.
                        if (i > -1 && i < buildingObject.workPositions.Length)
                        {
                            target = buildingObject.workPositions[i].position;
                            // Walking never changes Y, so a slot raised above 0.01 (such as a
                            // platform) is reached by snapping the transform there; slots on the
                            // ground are walked to.
                            if (target.y > 0.01f)
                            {
                                transform.position = target;
                            }
                        }
                    }
                }
                else
                //the unit is not working on the workplace
                {
                    // Leaving a raised slot puts the body back on the ground plane, where the
                    // plane-based steering works.
                    if (transform.position.y != 0)
                    {
                        transform.position = new Vector3(transform.position.x, 0, transform.position.z);
                    }
                }
            }
            else
            {
                if (transform.position.y != 0)
                {
                    transform.position = new Vector3(transform.position.x, 0, transform.position.z);
                }
            }

            //actions overrides
            if (action != null)
            {
                // Called every frame for the head action; PlaySounds itself returns unless the
                // action is flagged as playing sound.
                PlaySounds(action);
                //during the die action do not move and just wait near the corpse
                if (action.type == Action.Type.die)
                {
                    (action as ActionDie).dieTime = 3f;

                    // A dying unit stands still. DoAnimations gets handsFull false, and the return
                    // skips the box, weapon and steering logic for the rest of the frame.
                    speed = 0;
                    realAnimSpeed = 0f;

                    DoAnimations(action, false);
                    return;
                }
                else if (action.type == Action.Type.inHospital)
                {
                    // When the patient is no longer waiting, the target is child bedNumber of the
                    // building's first child, and near the bed (within 0.05) the unit turns toward
                    // the bed's right direction. Waiting patients are queued by WorldPos instead.
                    ActionInHospital actionInHospital = action as ActionInHospital;
                    if (!actionInHospital.isWaiting)
                    {
                        BuildingObject buildingObject = Ground.instance.buildingSpawner.GetBuildingObject(actionInHospital.buildingPoint);
                        if (buildingObject != null)
                        {
                            int bedNumber = (actionInHospital.building as HospitalBuilding).BedNumber(unitObject.unit);
                            if (bedNumber > -1)
                            {
                                Transform bedTransform = buildingObject.transform.GetChild(0).GetChild(bedNumber);
                                target = bedTransform.position;
                                if (Vector3.Distance(transform.position, target) < 0.05f)
                                {
                                    OrientTo(bedTransform.position + bedTransform.right);
                                }
                            }
                        }
                    }
                }
                //hide units in shuttle
                if (action.type == Action.Type.boardSpaceShuttle && (unitObject.unit.actions[0] as ActionBoardSpaceShuttle).waitingOnRamp)
                {
                    // Y of -1000 moves the body out of view while keeping its X/Z on the unit; the
                    // return stops all further movement and animation.
                    transform.position = new Vector3(unitObject.unit.worldX, -1000, unitObject.unit.worldZ);
                    return;
                }
                //hide units which are driving the shuttle
                if (action.type == Action.Type.drive && (unitObject.unit.actions[0] as ActionDrive).actionUnit.type == Unit.Type.spaceShuttle)
                {
                    transform.position = new Vector3(unitObject.unit.worldX, -1000, unitObject.unit.worldZ);
                    return;
                }
            }

            // A target exactly at the origin is treated as having no target, and nothing after
            // this point runs.
            if (target == Vector3.zero)
            {
                return;
            }

            bool sideIsFront = false;
            bool seatedInVehicle = false;
            bool showSelector = false;
            // Crew seated in a vehicle other than the shuttle copies the seat transform at its
            // index in the vehicle's crew list and the vehicle's rotation. seatedInVehicle then
            // turns off steering and forward translation.
            if (unitObject.unit.IsSeatedCrew()
                && unitObject.unit.inVehicle.crew != null
                && unitObject.unit.inVehicle.type != Unit.Type.spaceShuttle)
            {
                UnitObject inVehicleObject = UnitManager.instance.GetUnitObject(unitObject.unit.inVehicle);
                int driverSeatIndex = unitObject.unit.inVehicle.crew.IndexOf(unitObject.unit);
                if (inVehicleObject != null && driverSeatIndex >= 0)
                {
                    transform.position = inVehicleObject.driverSeats[driverSeatIndex].position;
                    transform.rotation = inVehicleObject.transform.rotation;
                    seatedInVehicle = true;
                }
            }

            // The selector is hidden while the unit is seated; the cached flag means SetActive is
            // called only when the value changes.
            showSelector = !seatedInVehicle;
            if(unitObject.activeSelectorObject != showSelector)
            {
                unitObject.selectorObject.SetActive(showSelector);
                unitObject.activeSelectorObject = showSelector;
            }

            // The planes follow the transform as it is after any seat or slot snapping above.
            frontal.SetNormalAndPosition(transform.forward, transform.position);
            sagital.SetNormalAndPosition(transform.right, transform.position);
            // Normal steering runs only when trigger avoidance did not take over, the destination
            // is not blocked and the unit is not seated.
            if (!steering
               && !blockedDestination
               && !seatedInVehicle)
            {
                // The sign picks the turn direction: negative means the target is to the left,
                // positive to the right.
                float sagitalDistance = sagital.GetDistanceToPoint(target);
                sideIsFront = frontal.GetSide(target);
                float distance = Vector3.Distance(transform.position, target); //distance 3D will wrok better on flying and maritimae vehicles
                // The target is ahead: turn toward it and accelerate. A target behind is handled
                // below by turning in place.
                if (sideIsFront)
                {
                    float targetSpeed;
                    // The arrival radius scales with unit speed: with Speed() 2, the unit stops
                    // within 0.1.
                    if (distance > 0.05f * unitObject.unit.Speed())
                    {
                        // sqrt(d² − s²) < d holds whenever the sagital offset s is non-zero, so
                        // the unit turns one fixed step toward that side. When the offset is zero
                        // it already faces the target and only LookAt runs.
                        if (Mathf.Sqrt(distance * distance - sagitalDistance * sagitalDistance) < distance)
                        {
                            if (sagitalDistance <= 0)
                            {
                                Turn(-SimManager.DeltaTime * rotationSpeed);
                                newSagital.SetNormalAndPosition(transform.right, transform.position);
                                // If the step turned past the target (it is now on the other
                                // side), LookAt snaps the heading exactly.
                                if (newSagital.GetDistanceToPoint(target) >= 0)
                                {
                                    transform.LookAt(target); //precision rotation
                                }
                            }
                            if (sagitalDistance >= 0)
                            {
                                Turn(SimManager.DeltaTime * rotationSpeed);
                                newSagital.SetNormalAndPosition(transform.right, transform.position);
                                if (newSagital.GetDistanceToPoint(target) <= 0)
                                {
                                    transform.LookAt(target); //precision rotation
                                }
                            }
                        }
                        else
                        {
                            transform.LookAt(target); //precinse rotation 
                        }
                        // The catch-up factor is continuous at 0.33 (0.33 + 0.66 ≈ 1): a distance
                        // of 0.1 gives 0.53 (slowing near the target), and 1.33 gives 2 (catching
                        // up when lagging).
                        float moveCatchUp = 1f;
                        if (distance < 0.33f)
                        {
                            moveCatchUp = 0.33f + distance * 2f;
                        }
                        else
                        {
                            moveCatchUp = 1f + (distance - 0.33f);
                        }

                        //biome cost slows down vehicles that use long paths while having higher move cost on the biome, flying vehicles are immune to this
                        Biome biome = Grid.instance.GetBiome(unitObject.unit.point);
                        // Example: Speed 1, a game-speed catch-up of 1, moveCost 2 and a distance
                        // of 0.1 give 1 × 1 / 2 × 0.53 ≈ 0.27.
                        targetSpeed = unitObject.unit.Speed() * UnitManager.instance.unitMoveCatchUp[(int)SimManager.instance.gameSpeed] / biome.moveCost * moveCatchUp;
                    }
                    else
                    {
                        targetSpeed = 0f;
                    }

                    //acelerate
                    if (Mathf.Abs(speed - targetSpeed) > SimManager.DeltaTime * UnitManager.instance.Acceleration())
                    {
                        if (speed < targetSpeed)
                        {
                            speed += SimManager.DeltaTime * UnitManager.instance.Acceleration();
                        }
                        else
                        {
                            speed -= SimManager.DeltaTime * UnitManager.instance.Acceleration();
                        }
                    }
                    else
                    {
                        speed = targetSpeed;
                    }
                }
                else
                //just orient
                {
                    // Behind the unit it turns in place at the full rate and decelerates. This
                    // threshold is a fixed 0.05 and does not scale with speed.
                    if (distance > 0.05f)
                    {
                        if (sagitalDistance <= 0)
                        {
                            Turn(-SimManager.DeltaTime * rotationSpeed);
                        }
                        if (sagitalDistance >= 0)
                        {
                            Turn(SimManager.DeltaTime * rotationSpeed);
                        }
                    }
                    if (speed > 0)
                    {
                        // This step can make speed slightly negative; the next frame clamps it to
                        // 0, and forward translation needs speed > 0 anyway.
                        speed -= (UnitManager.instance.Acceleration() * SimManager.DeltaTime);
                    }
                    else
                    {
                        speed = 0f;
                    }
                }
            }

            steering = false; //steering is set again on its event, false before next update.
            blockedDestination = false; //this will be set again if is blocked by buildings, false before next update

            //box or shoulder weapon
            UnitBlueprint blueprint = unitObject.unit.GetBlueprint();
            // The box logic depends only on whether any mats are carried, not on which or how
            // many.
            bool handsFull = unitObject.unit.mats.TotalNumOfMats() != 0;
            if (handsFull)
            {
                // The box is requested once when carrying starts. Persons get the backpack or hand
                // offset at scale 0.6; other unit types get the holder origin at scale one.
                if (box == null)
                {
                    Vector3 localPos = Vector3.zero;
                    Vector3 localScale = Vector3.one;

                    if (blueprint.isPerson)
                    {
                        if (unitObject.unit.HasEquipment(Mats.Type.backpack))
                        {
                            localPos = backpackLocalPos;
                        }
                        else
                        {
                            localPos = boxLocalPos;
                        }
                        localScale = boxScale;
                    }

                    box = MatManager.instance.matBoxPool.Request(boxHolder, localPos);
                    box.transform.localScale = localScale;
                    box.transform.localRotation = Quaternion.identity;
                    
                    int firstMatInStorage = unitObject.unit.mats.IndexOfFirstMatInStorage();
                    // The icon sprite on the box's second child is set from that mat's blueprint
                    // only when the index is above zero.
                    if(firstMatInStorage > 0)
                    {
                        box.transform.GetChild(1).GetComponent<SpriteRenderer>().sprite = MatManager.instance.blueprints[firstMatInStorage].icon;
                    }

                    // Records the pooled box's current active state, so the later show and hide
                    // checks compare against it.
                    unitObject.activeBox = box.activeSelf;
                }
            }
            else
            {
                if (box != null)
                {
                    // Scale goes back to one before the box returns to the pool, so the next
                    // requester does not inherit 0.6.
                    box.transform.localScale = Vector3.one;
                    MatManager.instance.matBoxPool.Return(box);
                }
                box = null;
                unitObject.activeBox = false;
            }

            //sidestep when close to an object
            if (blueprint.movementType == UnitBlueprint.MovementType.ground
                && unitObject.unit.CurrentAction() != null
                && (unitObject.unit.CurrentAction().type == Action.Type.moveTo
                    || unitObject.unit.CurrentAction().type == Action.Type.fightMelee)
            )
            {
                SideStep();
            }

            //weapon
            Mats.Type weaponMelee = unitObject.unit.MeleeWeapon();
            // The melee weapon goes into the right hand during fightMelee and onto backpackMaster
            // otherwise. Stowing waits for dontChangeAnim, so the attack animation finishes with
            // the weapon in hand. Comparing the parent first avoids re-parenting every frame.
            if (weaponMelee != Mats.Type.none
                && unitObject.weaponMelee != null)
            {
                if (action != null && action.type == Action.Type.fightMelee)
                {
                    if (unitObject.weaponMelee.transform.parent != unitObject.rightHand)
                    {
                        unitObject.weaponMelee.transform.SetParent(unitObject.rightHand, false);
                        unitObject.weaponMelee.transform.localRotation = EquipmentManager.instance.GetBlueprint(weaponMelee).equipedRot;
                        unitObject.weaponMelee.transform.localPosition = EquipmentManager.instance.GetBlueprint(weaponMelee).equipedPos;
                    }
                }
                else
                {
                    if (dontChangeAnim <= 0 && unitObject.weaponMelee.transform.parent != unitObject.backpackMaster)
                    {
                        unitObject.weaponMelee.transform.SetParent(unitObject.backpackMaster, false);
                        unitObject.weaponMelee.transform.localRotation = EquipmentManager.instance.GetBlueprint(weaponMelee).stowedRot;
                        unitObject.weaponMelee.transform.localPosition = EquipmentManager.instance.GetBlueprint(weaponMelee).stowedPos;
                    }
                }
            }
            //ranged weapon
            Mats.Type weaponRanged = unitObject.unit.RangedWeaponWithAmmo();
            // With a shoot target, the ranged weapon goes into the left hand and the unit turns
            // toward the target; without one it goes onto shoulderMaster and a carried box is
            // shown again.
            if (weaponRanged != Mats.Type.none
                && unitObject.weaponRanged != null)
            {
                Point shootTarget = unitObject.unit.ShootTarget();
                if (shootTarget != null)
                {
                    if (unitObject.weaponRanged.transform.parent != unitObject.leftHand)
                    {
                        unitObject.weaponRanged.transform.SetParent(unitObject.leftHand, false);
                        unitObject.weaponRanged.transform.localRotation = EquipmentManager.instance.GetBlueprint(weaponRanged).equipedRot;
                        unitObject.weaponRanged.transform.localPosition = EquipmentManager.instance.GetBlueprint(weaponRanged).equipedPos;
                    }
                    OrientTo(Grid.PointToVec3(shootTarget));
                    //deactivate box if the hands holding it are using the ranged weapon
                    if (box != null && !unitObject.unit.HasEquipment(Mats.Type.backpack) && unitObject.activeBox) // if the unit has a backpack the back is holing the box
                    {
                        box.SetActive(false);
                        unitObject.activeBox = false;
                    }
                }
                else
                {
                    //stow ranged weapon
                    if (unitObject.weaponRanged != null && dontChangeAnim <= 0 && unitObject.weaponRanged.transform.parent != unitObject.shoulderMaster)
                    {
                        unitObject.weaponRanged.transform.SetParent(unitObject.shoulderMaster, false);
                        unitObject.weaponRanged.transform.localRotation = EquipmentManager.instance.GetBlueprint(weaponRanged).stowedRot;
                        unitObject.weaponRanged.transform.localPosition = EquipmentManager.instance.GetBlueprint(weaponRanged).stowedPos;
                    }

                    //activate box 
                    if (box != null && !unitObject.activeBox)
                    {
                        box.SetActive(true);
                        unitObject.activeBox = true;
                    }
                }
            }
            // Tanks have no hand weapon but still turn their body toward the shoot target.
            if (unitObject.unit.type == Unit.Type.tank)
            {
                Point shootTarget = unitObject.unit.ShootTarget();
                if (shootTarget != null)
                {
                    OrientTo(Grid.PointToVec3(shootTarget));
                }
            }

            // For persons carrying the box in their hands, visibility follows hideBoxActivities
            // for the current action type. It is toggled only on change and is the last box
            // visibility step of the frame.
            if (box != null && blueprint.isPerson && !unitObject.unit.HasEquipment(Mats.Type.backpack))
            {
                bool show = !UnitManager.instance.hideBoxActivities.Contains(unitObject.unit.CurrentActionType());
                if (unitObject.activeBox != show)
                {
                    box.SetActive(show);
                    unitObject.activeBox = show;
                }
            }

            // Forward translation needs a target ahead, a living unit and no seat. Example:
            // blueprint speed 1 caps speed at 2.
            if (!seatedInVehicle
                && speed > 0
                && sideIsFront
                && unitObject.unit.Health() > 0)
            {
                if (speed > blueprint.speed * 2)
                {
                    speed = blueprint.speed * 2;
                }
                transform.Translate(0, 0, SimManager.DeltaTime * speed, Space.Self);
                realAnimSpeed = speed;
            }
            else
            {
                realAnimSpeed = 0;
            }

            //move height for flying units
            if (unitObject.unit.GetBlueprint().movementType == UnitBlueprint.MovementType.air
               && unitObject.unit.type != Unit.Type.rocket
               && unitObject.unit.type != Unit.Type.spaceShuttle)
            {
                float targetFlyOver = 0;
                Biome biome = Grid.instance.GetBiome(unitObject.unit.point);
                if (biome != null)
                {
                    targetFlyOver = biome.flyoverHeight;
                }
                //go above buildings
                if (BuildingManager.instance.GetBuilding(unitObject.unit.point, false) != null)
                {
                    targetFlyOver = 0.8f;
                }
                // A dead band of ±0.1: flyOver 0.5 and target 0.8 rise at 1 per second. Within 0.1
                // of the target both branches run and cancel, so the height holds.
                if (flyOver + 0.1f > targetFlyOver)
                {
                    flyOver -= SimManager.DeltaTime;
                }
                if (flyOver - 0.1f < targetFlyOver)
                {
                    flyOver += SimManager.DeltaTime;
                }
                flyObject.localPosition = new Vector3(0, flyOver, 0);
            }

            unitObject.underline.transform.rotation = hBarRot;

            // Called after translation, so realAnimSpeed already holds this frame's movement.
            DoAnimations(action, handsFull);

            //trigger collider fix
            if (triggerCollider != null)
            {
                // Decrements once per frame, so sustained overlap from the OnTriggerStay callbacks
                // of one physics step can push it past the limit.
                if (triggers > 0)
                {
                    triggers -= 1;
                }
                // The collider is also off while the unit is inside a vehicle.
                triggerCollider.enabled = triggers < triggerLimit && unitObject.unit.inVehicle == null;
            }
        }

        /// <summary>
        /// Turns toward vec at a rate proportional to its signed distance from the sagital plane:
        /// 0.2 to the right with DeltaTime 0.02 gives 200 × 0.02 × 0.2 = 0.8 degrees. Offsets under
        /// 0.01 give no turn, and a point straight ahead or behind also gives none.
        /// </summary>
        void OrientTo(Vector3 vec)
        {
            //orient towards activity
            Plane another_sagital = new Plane(transform.right, transform.position);
            float distanceToActivity = another_sagital.GetDistanceToPoint(vec);
            if (Mathf.Abs(distanceToActivity) > 0.01f)
            {
                if (distanceToActivity <= 0)
                {
                    Turn(SimManager.DeltaTime * rotationSpeed * distanceToActivity);
                }
                if (distanceToActivity >= 0)
                {
                    Turn(SimManager.DeltaTime * rotationSpeed * distanceToActivity);
                }
            }
        }

        /// <summary>
        /// Pushes a ground unit away from up to five other colliders on layer 10 that overlap a
        /// small sphere at its feet. Only the horizontal offsets are summed, and the sum is clamped
        /// to length 0.1.
        /// </summary>
        void SideStep()
        {
            RaycastHit[] hit = Physics.SphereCastAll(new Ray(transform.position, Vector3.down), 0.03f, 0.01f, 1 << 10);

            //hit all always has one, that is the own unit
            if (hit.Length > 1)
            {
                int i = 0;
                Vector3 stepVector = Vector3.zero;
                foreach (RaycastHit collision in hit)
                {
                    if (collision.collider.gameObject != gameObject)
                    {
                        // The break after the fifth other hit bounds the push, however crowded the
                        // tile is.
                        i += 1;
                        Vector3 center = transform.position - collision.transform.position;
                        center[1] = 0; //ignore the vertical part of the vector
                        stepVector += center;
                        if (i > 4)
                        {
                            break;
                        }
                    }
                    // Example: one neighbour 0.02 to the east gives a 0.02 westward vector, left
                    // unscaled; 0.3 total would shrink to 0.1.
                    if (stepVector.magnitude > 0.1f)
                    {
                        stepVector.Normalize();
                        stepVector *= 0.1f;
                    }
                    // The translation sits inside the loop, so it runs once per hit with the sum
                    // accumulated so far, scaled by DeltaTime.
                    transform.Translate(stepVector * SimManager.DeltaTime, Space.World);
                }
            }
        }

        /// <summary>
        /// A positive angle turns clockwise seen from above, toward the right side, matching a
        /// positive sagital distance.
        /// </summary>
        void Turn(float angle)
        {
            transform.Rotate(transform.up, angle);
        }

        /// <summary>
        /// Called by physics for every overlapping collider; each call counts toward triggers
        /// before any filtering. It sidesteps other units, or steers around and past static
        /// obstacles, but only while the unit moves and is alive.
        /// </summary>
        void OnTriggerStay(Collider other)
        {
            triggers += 1;

            //forest are just for life and environment, probably should not be needed in trigger mode
            if (other.CompareTag("Forest"))
            {
                return;
            }

            //just if the unit is moving
            if (unitObject.unit.CurrentActionType() != Action.Type.moveTo)
            {
                return;
            }
            //and not dead
            if (unitObject.unit.Health() == 0)
            {
                return;
            }

            UnitObject otherUnitObject = other.GetComponent<UnitObject>();

            bool isUnit = false;
            if (otherUnitObject != null)
            {
                //add movemente when the unit is parked in the car
                if (otherUnitObject.unit.IsSeatedCrew())
                {
                    return;
                }
                isUnit = true;
            }
            else
            //if is not a unit is a tree, a  building or maybe a wall
            {
                // Water units ignore non-unit colliders.
                if (unitObject.unit.GetBlueprint().movementType == UnitBlueprint.MovementType.water)
                {
                    return;
                }
            }

            // With no current action, a unit on a city tile with a house has its simulated world
            // position moved to the flagpole. That position is what WorldPos reads next frame.
            if (unitObject.unit.CurrentAction() == null)
            {
                Biome biome = Grid.instance.GetBiome(unitObject.unit.point);
                if (biome != null)
                {
                    if (biome.type == Biome.BiomeType.city)
                    {
                        HouseObject houseObject = Ground.instance.environs.GetHouse(unitObject.unit.point);

                        if (houseObject != null)
                        {
                            unitObject.unit.worldX = houseObject.flagpole.transform.position.x;
                            unitObject.unit.worldZ = houseObject.flagpole.transform.position.z;
                        }
                    }
                }
                // Close to the target with something in the way, the unit stops and is marked
                // blocked, so the next Update does not steer it into the obstacle.
                if (Vector3.Distance(transform.position, target) < 0.5f)
                {
                    speed = 0;
                    blockedDestination = true;
                    return;
                }
            }
            else
            {
                // Liberating units are moved onto the house's flagpole in the simulated world
                // position.
                if (unitObject.unit.CurrentAction().type == Action.Type.liberate)
                {
                    HouseObject houseObject = Ground.instance.environs.GetHouse(unitObject.unit.point);

                    if (houseObject != null)
                    {
                        unitObject.unit.worldX = houseObject.flagpole.transform.position.x;
                        unitObject.unit.worldZ = houseObject.flagpole.transform.position.z;
                    }
                }
                else if (unitObject.unit.CurrentAction().type == Action.Type.die)
                {
                    return;
                }
                else if (unitObject.unit.CurrentAction().type == Action.Type.inHospital)
                {
                    return;
                }
            }

            // Contact point on the other collider, tested against the planes from the last Update.
            Vector3 point = other.ClosestPoint(transform.position);

            // Against another unit, a lateral slide at 0.1 per second away from the side of the
            // contact point is enough; the unit keeps its heading.
            if (isUnit)
            {
                //because triggers are fixed, simple object avoidance is enough
                if (sagital.GetSide(point))
                {
                    transform.Translate(-SimManager.DeltaTime * 0.1f, 0, 0, Space.Self);
                }
                else
                {
                    transform.Translate(SimManager.DeltaTime * 0.1f, 0, 0, Space.Self);
                }
            }
            else
            {
                // Against a static obstacle, this callback takes over steering for the next
                // Update. If the contact is ahead, the unit turns away at steerRotationSpeed,
                // faster than normal steering.
                steering = true;
                if (frontal.GetSide(point))
                {
                    if (sagital.GetSide(point))
                    {
                        Turn(-SimManager.DeltaTime * steerRotationSpeed);
                    }
                    else
                    {
                        Turn(SimManager.DeltaTime * steerRotationSpeed);
                    }
                }

                //speed
                if (speed < unitObject.unit.Speed() * 0.9f)
                {
                    speed += SimManager.DeltaTime * UnitManager.instance.Acceleration();
                }
                else
                {
                    speed -= SimManager.DeltaTime * UnitManager.instance.Acceleration();
                }

                // While an attack animation is locked, the unit does not creep forward.
                if (dontChangeAnim <= 0)
                {
                    transform.Translate(0, 0, SimManager.DeltaTime * speed, Space.Self);
                }
            }
        }

        /// <summary>
        /// Chooses the Animator state and playback speed for persons only. Game speed maps pause to
        /// 0, normal to 1 and fast to 3; any other game speed keeps 1. Seated crew take a state
        /// from the vehicle type and return early without the movement multiplier.
        /// </summary>
        void DoAnimations(Action action, bool handsFull)
        {
            if (!unitObject.unit.GetBlueprint().isPerson)
            {
                return;
            }

            //pause on hidden animations, maybe could be self implemented on the animator
            if (unitObject.showingMesh != UnitObject.ShowingMesh.animated)
            {
                animator.speed = 0;
                return;
            }

            float targetGameSpeed = 1f;

            switch (SimManager.instance.gameSpeed)
            {
                case SimManager.GameSpeed.pause:
                    {
                        animator.speed = 0f;
                        return;
                    }
                case SimManager.GameSpeed.normal:
                    targetGameSpeed = 1f;
                    break;
                case SimManager.GameSpeed.fast:
                    targetGameSpeed = 3f;
                    break;
            }

            //if it is a vehicle the animation simply changes
            if (unitObject.unit.IsSeatedCrew())
            {
                Unit vehicle = unitObject.unit.inVehicle;
                // Crew of a cart plays run while the cart's own action is moveTo, and stand
                // otherwise.
                if (vehicle.type == Unit.Type.cart)
                {
                    if (vehicle.CurrentActionType() == Action.Type.moveTo)
                    {
                        AnimatorSet(AnimType.run);
                    }
                    else
                    {
                        AnimatorSet(AnimType.stand);
                    }
                }
                else if (vehicle.type == Unit.Type.raft
                         || vehicle.type == Unit.Type.truck
                         || vehicle.type == Unit.Type.barge
                         || vehicle.type == Unit.Type.zeppelin)
                {
                    // Crew of these vehicles plays the attack animation of its active ranged
                    // weapon while driving with a ranged or giant target, and stand otherwise.
                    if (unitObject.unit.CurrentAction().type == Action.Type.drive)
                    {
                        if ((unitObject.unit.CurrentAction() as ActionDrive).rangedTarget != null
                            || (unitObject.unit.CurrentAction() as ActionDrive).giantTarget != null)
                        {
                            Mats.Type activeRangedWeapon = unitObject.unit.ActiveRangedWeapon();
                            if (activeRangedWeapon == Mats.Type.bow)
                            {
                                AnimatorSet(AnimType.shootArrow);
                            }
                            if (activeRangedWeapon == Mats.Type.rifle)
                            {
                                AnimatorSet(AnimType.fireRifle);
                            }
                            if (activeRangedWeapon == Mats.Type.granadeLauncher)
                            {
                                AnimatorSet(AnimType.launchGranade);
                            }

                        }
                        else
                        //just ride
                        {
                            AnimatorSet(AnimType.stand);
                        }
                    }
                    else
                    {
                        AnimatorSet(AnimType.stand);
                    }
                }
                else if (vehicle.type == Unit.Type.baloon)
                //even if baloon has has travel action it only floats 
                {
                    AnimatorSet(AnimType.stand);
                }
                else if (vehicle.type == Unit.Type.tank
                         || vehicle.type == Unit.Type.nuke
                         || vehicle.type == Unit.Type.spaceShuttle)
                {
                    AnimatorSet(AnimType.stand);
                }
                else
                {
                    print("todo");
                }
                //cut here for vehicles with crew
                if (animator != null)
                {
                    animator.speed = targetGameSpeed;
                }
                return;
            }

            // Moving units (above 0.1) run or carry. The multiplier ties playback to ground speed:
            // 0.5 gives 1×, and 3× on fast game speed.
            float speedMultiplier = 1f;
            if (realAnimSpeed > 0.1f)
            {
                if (handsFull)
                {
                    //backpack gives the run animation its back 
                    if (unitObject.unit.HasEquipment(Mats.Type.backpack))
                    {
                        AnimatorSet(AnimType.run);
                    }
                    else
                    {
                        AnimatorSet(AnimType.runWithBox);
                    }
                }
                else
                {
                    AnimatorSet(AnimType.run);
                }
                speedMultiplier = realAnimSpeed * 2f;
            }
            else
            {
                if (action == null)
                {
                    AnimatorSet(AnimType.stand);
                }
                else
                {
                    // The first group of action types deliberately calls nothing and keeps
                    // whatever state was last set. Unknown types are logged and likewise keep the
                    // state.
                    switch (action.type)
                    {
                        case Action.Type.deliverMats:
                        case Action.Type._available:
                        case Action.Type.supplyHouse:
                        case Action.Type.supplyAmmo:
                        case Action.Type.drive:
                        case Action.Type.none:
                        case Action.Type.pickupVehicle:
                        case Action.Type.deploy:
                        case Action.Type.follow:
                            break;

                        case Action.Type.moveTo:
                        case Action.Type.equip:
                        case Action.Type.transfer:
                        case Action.Type.getHealing:
                        case Action.Type.boardSpaceShuttle:
                            AnimatorSet(AnimType.stand);
                            break;

                        case Action.Type.liberate:
                        case Action.Type.construct:
                        case Action.Type.work:
                        case Action.Type.collectRag:
                        case Action.Type.heal:
                        case Action.Type.gatherResource:
                        case Action.Type.gatherResourceFree:
                        case Action.Type.waterField:
                        case Action.Type.harvestField:
                        case Action.Type.fireCannon://might need his own animation
                        case Action.Type.foundBuilding:
                            AnimatorSet(AnimType.work);
                            break;
                        case Action.Type.fightMelee:
                            AnimatorSet(AnimType.melee);
                            break;
                        case Action.Type.fightGiant:
                            ActionFightGiant actionFightGiant = action as ActionFightGiant;
                            // meleeOrRanged true selects melee; false picks the animation for the
                            // active ranged weapon.
                            if (actionFightGiant.meleeOrRanged)
                            {
                                AnimatorSet(AnimType.melee);
                            }
                            else
                            //ranged
                            {
                                Mats.Type activeRangedWeapon = unitObject.unit.ActiveRangedWeapon();
                                if (activeRangedWeapon == Mats.Type.bow)
                                {
                                    AnimatorSet(AnimType.shootArrow);
                                }
                                if (activeRangedWeapon == Mats.Type.rifle)
                                {
                                    AnimatorSet(AnimType.fireRifle);
                                }
                                if (activeRangedWeapon == Mats.Type.granadeLauncher)
                                {
                                    AnimatorSet(AnimType.launchGranade);
                                }
                            }
                            break;
                        case Action.Type.fightRanged:
                            Mats.Type activeRangedWeapon2 = unitObject.unit.ActiveRangedWeapon();
                            if (activeRangedWeapon2 == Mats.Type.bow)
                            {
                                AnimatorSet(AnimType.shootArrow);
                            }
                            if (activeRangedWeapon2 == Mats.Type.rifle)
                            {
                                AnimatorSet(AnimType.fireRifle);
                            }
                            if (activeRangedWeapon2 == Mats.Type.granadeLauncher)
                            {
                                AnimatorSet(AnimType.launchGranade);
                            }
                            break;
                        case Action.Type.inHospital:
                            ActionInHospital actionInHospital = action as ActionInHospital;
                            if (actionInHospital.isWaiting)
                            {
                                AnimatorSet(AnimType.stand);
                            }
                            else
                            {
                                AnimatorSet(AnimType.lieInBed);
                            }
                            break;
                        case Action.Type.die:
                            AnimatorSet(AnimType.die);
                            break;

                        default:
                            Debug.Log("missing implementation " + action.type);
                            break;
                    }
                }
            }

            //animator can be null after the unit is deleted beacuse the engin unit is set to null before deleting the unit
            if (animator != null)
            {
                animator.speed = targetGameSpeed * speedMultiplier;
            }
        }

        /// <summary>
        /// Clears the cached state, so the next AnimatorSet writes animIndex even when the
        /// requested state matches the previous one.
        /// </summary>
        public void SetUnknownAnimation()
        {
            lastAnim = AnimType.unknown;
        }

        /// <summary>
        /// Writes the integer animIndex parameter for a state. While dontChangeAnim is positive,
        /// each call only subtracts the frame's Time.deltaTime (real time, not simulation time) and
        /// drops the request, so a melee swing plays for 3 s and a shot for 1 s.
        /// </summary>
        void AnimatorSet(AnimType animType)
        {
            //delay animation ater a melee or ranged, to get the animation working
            if (dontChangeAnim > 0)
            {
                dontChangeAnim -= Time.deltaTime;
                return;
            }

            if (lastAnim != animType)
            {
                int targetAnimIndex = 0;
                switch (animType)
                {
                    case AnimType.stand:
                        targetAnimIndex = 0;
                        break;
                    case AnimType.run:
                        targetAnimIndex = 1;
                        break;
                    case AnimType.runWithBox:
                        targetAnimIndex = 2;
                        break;
                    case AnimType.work:
                        targetAnimIndex = 3;
                        break;
                    // Melee and die alternate between two clips by ID parity: ID 7 gets index 5
                    // and dies with 7; ID 8 gets 4 and 6.
                    case AnimType.melee:
                        //alternate attack style by unit ID
                        if (unitObject.unit.ID % 2 == 0)
                        {
                            targetAnimIndex = 4;
                        }
                        else
                        {
                            targetAnimIndex = 5;
                        }

                        dontChangeAnim = 3f;
                        break;
                    case AnimType.die:
                        //alternate die style by unit ID
                        if (unitObject.unit.ID % 2 == 0)
                        {
                            targetAnimIndex = 6;
                        }
                        else
                        {
                            targetAnimIndex = 7;
                        }
                        break;
                    case AnimType.shootArrow:
                        dontChangeAnim = 1f;
                        targetAnimIndex = 8;
                        break;
                    case AnimType.lieInBed:
                        targetAnimIndex = 9;
                        break;
                    case AnimType.fireRifle:
                        targetAnimIndex = 10;
                        dontChangeAnim = 1f;
                        break;
                    case AnimType.launchGranade:
                        targetAnimIndex = 11;
                        dontChangeAnim = 1f;
                        break;

                    default:
                        Debug.Log("not implemented");
                        break;
                }
                // animIndex is the only Animator parameter set here; the controller's transitions
                // must key on it.
                animator.SetInteger("animIndex", targetAnimIndex);
                lastAnim = animType;
            }
        }

        /// <summary>
        /// Plays a positional effect for construct and gatherResource actions only, and only while
        /// the action is flagged as playing sound. Update calls it every frame.
        /// </summary>
        void PlaySounds(Action action)
        {
            if (!action.playingSound)
            {
                return;
            }

            if (action.type == Action.Type.construct)
            {
                Sound.instance.PlaySoundEffect(Sound.SoundType.hammerBuilding, transform.position);
            }
            else
            if (action.type == Action.Type.gatherResource)
            {
                Sound.instance.PlaySoundEffect(Sound.SoundType.cuttingTree, transform.position);
            }
        }

        /// <summary>
        /// Returns the ground position a unit should stand at for its current action; the default
        /// is the simulated worldX/worldZ. For fights it also turns the unit through OrientTo, so
        /// calling it has a side effect on rotation.
        /// </summary>
        public Vector3 WorldPos(Vector3 variation)
        {
            Action.Type actionType = unitObject.unit.CurrentActionType();
            if (actionType == Action.Type.none)
            {
                return new Vector3(unitObject.unit.worldX, 0, unitObject.unit.worldZ);
            }

            if (actionType == Action.Type.moveTo
                || actionType == Action.Type.follow)
            {
                // A follow action that is not an ActionMoveTo casts to null and takes the
                // fallback.
                ActionMoveTo actionMoveTo = unitObject.unit.actions[0] as ActionMoveTo;
                if (actionMoveTo == null
                    || actionMoveTo.path == null
                    || actionMoveTo.path.Count < 2)
                {
                    return new Vector3(unitObject.unit.worldX, 0, unitObject.unit.worldZ);
                }
                // At the start of a path the unit heads straight for the action's destination
                // coordinates.
                if (actionMoveTo.pathIndex < 2)
                {
                    return new Vector3(actionMoveTo.destinationX, 0, actionMoveTo.destinationZ);
                }
                // Interpolates between the current path node and the previous one by progress:
                // previous (3,0,4), current (4,0,4) and progress 0.25 give (3.75,0,4) plus the
                // variation.
                Point prevPoint = actionMoveTo.path[actionMoveTo.pathIndex - 1];
                Vector3 prevVector = Grid.PointToVec3(prevPoint);

                //exceptions for buildings that interpolation makes them flow in a bad way
                Building building = BuildingManager.instance.GetBuilding(prevPoint, false);
                // When the previous tile holds a bridge or gate, the unit aims at that tile's
                // centre offset (without variation) instead of interpolating, so it keeps to the
                // passage.
                if (building != null)
                {
                    if (building.GetBlueprint().functionBridge
                    || building.type == Building.Type.palisadeGate
                    || building.type == Building.Type.concreteGate)
                    {
                        return prevVector + Utils.halfVec;
                    }
                }
                Vector3 crrVector = Grid.PointToVec3(actionMoveTo.path[actionMoveTo.pathIndex]);
                return crrVector + (prevVector - crrVector) * actionMoveTo.progress + variation;
            }
            else if (actionType == Action.Type.construct)
            {
                ActionConstruct actionConstruct = unitObject.unit.actions[0] as ActionConstruct;
                // On the building's own tile the unit stands at the tile corner plus the per-unit
                // variation; the point's y feeds world Z. From an adjacent tile (squared distance
                // 1 or 2) it stands 0.3 from the building centre, on its own side.
                if (actionConstruct.buildingPoint == unitObject.unit.point)
                {
                    return new Vector3(actionConstruct.buildingPoint.x + targetVariation.x, 0, actionConstruct.buildingPoint.y + targetVariation.z);
                }
                else
                {
                    if (Point.SquareDist(actionConstruct.buildingPoint, unitObject.unit.point) < 3)
                    {
                        Vector3 buildingVector = Grid.PointToVec3(actionConstruct.buildingPoint);
                        Vector3 unitVector = Grid.PointToVec3(unitObject.unit.point);
                        return buildingVector + (unitVector - buildingVector).normalized * 0.3f + Utils.halfVec;
                    }
                }
            }
            else if (actionType == Action.Type.liberate)
            {
                // Liberators stand at the house flagpole; without a house they fall back to the
                // world position.
                HouseObject houseObject = Ground.instance.environs.GetHouse(unitObject.unit.point);
                if (houseObject != null)
                {
                    return houseObject.flagpole.transform.position;
                }
            }
            else if (actionType == Action.Type.heal)
            {
                ActionHeal actionHeal = unitObject.unit.actions[0] as ActionHeal;
                if (actionHeal != null)
                {
                    Unit targetUnit = actionHeal.actionUnit;
                    if (targetUnit != null)
                    {
                        UnitObject targetUnitObject = UnitManager.instance.GetUnitObject(targetUnit);
                        if (targetUnitObject != null)
                        {
                            //move to picth them up / heal
                            Vector3 targetOfHealingVector = Grid.PointToVec3(unitObject.unit.point) + Utils.halfVec;
                            Vector3 healingTargetTrans = targetUnitObject.transform.position + (targetOfHealingVector - targetUnitObject.transform.position).normalized * 0.1f;
                            healingTargetTrans.y = 0;
                            return healingTargetTrans;
                        }
                    }
                }
            }
            else if (actionType == Action.Type.fightGiant)
            {
                ActionFightGiant actionFightGiant = unitObject.unit.actions[0] as ActionFightGiant;
                if (actionFightGiant != null)
                {
                    GiantObject giantObject = Ground.instance.enemySpawner.GetGiantObject(actionFightGiant.giantID);
                    if (giantObject != null)
                    {
                        // In melee, units ring the giant at radius 0.5; each unit's direction
                        // comes from its variation minus Utils.halfVec. Ranged fighters only turn
                        // and keep their default position.
                        if (actionFightGiant.meleeOrRanged)
                        {
                            OrientTo(giantObject.transform.position);
                            //positions to the side of the giant
                            return giantObject.transform.position + (variation - Utils.halfVec).normalized * 0.5f;
                        }
                        else
                        {
                            OrientTo(giantObject.transform.position);
                        }
                    }
                }
            }
            else if (actionType == Action.Type.fightMelee
                     && SimManager.instance.sim.simData.motherPoint != null
                     && unitObject.unit.point == SimManager.instance.sim.simData.motherPoint)
            {
                // Fighting at the mother point spreads units on a ring of radius 1.5, using the
                // same variation-based direction as for giants.
                Vector3 motherVector = Grid.PointToVec3(SimManager.instance.sim.simData.motherPoint);
                OrientTo(motherVector);
                return motherVector + (variation - Utils.halfVec).normalized * 1.5f;
            }

            // Equipping, transferring and waiting in hospital line the units of a tile up in a
            // queue instead of stacking them.
            bool aroundTile = false;
            if (actionType == Action.Type.equip
                || actionType == Action.Type.transfer)
            {
                aroundTile = true;
            }
            if (actionType == Action.Type.inHospital
                && (unitObject.unit.actions[0] as ActionInHospital).isWaiting)
            {
                aroundTile = true;
            }
            //move to pick up / equip cart or heal
            if (aroundTile)
            {
                Unit[] unitsOnMyTile = UnitManager.instance.UnitsOnTile(unitObject.unit.point, false);
                int myPositionIndex = -1;
                for (int i = 0; i < unitsOnMyTile.Length; i++)
                {
                    if (unitObject.unit.ID == unitsOnMyTile[i].ID)
                    {
                        // The queue index counts from the end of the tile's unit list: with 3
                        // units, the first listed gets 3 and the last gets 1. A unit missing from
                        // the list gets no queue slot and uses the world position.
                        myPositionIndex = unitsOnMyTile.Length - i;
                        break;
                    }
                }
                if (myPositionIndex > -1)
                {
                    return QueuLinePos(myPositionIndex);
                }
            }
            return new Vector3(unitObject.unit.worldX, 0, unitObject.unit.worldZ);
        }

        /// <summary>
        /// Lays queue slots in a snake along the direction from the unit's tile toward its first
        /// passable neighbour. Slots start 0.5 out from the tile centre and are spaced 0.07 apart,
        /// with 15 per row; each new row shifts 0.2 sideways and runs in the opposite direction.
        /// </summary>
        Vector3 QueuLinePos(int index)
        {
            Point around = Grid.Around8PointFirst(unitObject.unit.point, unitObject.unit.GetBlueprint().movementType);
            // With no passable neighbour there is no queue direction, so the unit stays at its
            // world position.
            if (around == null)
            {
                return new Vector3(unitObject.unit.worldX, 0, unitObject.unit.worldZ);
            }
            Vector3 unitTile = Grid.PointToVec3(unitObject.unit.point);
            Vector3 aroundTile = Grid.PointToVec3(around);
            Vector3 directionAroundTile = (aroundTile - unitTile).normalized;
            Vector3 separateToLeftTile = Vector3.Cross(directionAroundTile, Vector3.up) * 0.2f;

            Vector3 pos = unitTile + Utils.halfVec + directionAroundTile * 0.5f;
            // Index 3 sits 0.5 + 0.21 along row 0. Index 17 is on row 1 (odd), so it runs back:
            // 0.5 + 1.05 − 0.14 along and 0.2 to the side.
            if (index / 15 % 2 == 0)
            {
                pos += directionAroundTile * 0.07f * (index % 15) + separateToLeftTile * (index / 15);
            }
            else
            {
                pos += directionAroundTile * 0.07f * 15f - directionAroundTile * 0.07f * (index % 15) + separateToLeftTile * (index / 15);
            }

            // Flattened to the ground plane, since the steering works in that plane.
            return new Vector3(pos.x, 0, pos.z);
        }
    }
}
