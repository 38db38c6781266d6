/*
 * Shows one Unit in the scene as a pooled, selectable object. OnRequest copies the current active
 * state of the selector, healthbar, underline and mesh into cached flags, and later code checks
 * these flags so that SetActive is only called when visibility really changes. UpdateEquipment
 * keeps the backpack and weapon objects in line with the unit's equipment, taking them from and
 * returning them to their own pools. HealthBar writes the health fraction and selection strength
 * into the healthbar material and fires the death effects. The selection methods turn the Select
 * and Overlays singletons' state into underline, healthbar, selector material and selector mesh.
 * OnReturn hands equipment back and clears unit, and UpdateEquipment, HealthBar and
 * UpdateSelectorIcon all dereference unit, so it must be assigned before any of them runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Random = UnityEngine.Random;
namespace Brinetor
{
    public class UnitObject : MonoBehaviour, IPoolable, ISelectable
    {
        /// <summary>
        /// Data model shown by this object; OnReturn sets it to null while the object sits in the
        /// pool.
        /// </summary>
        public Unit            unit;
        public Unit.Type       type;
        public GameObject      mesh;
        public Animator        animator;
        public Select.SelectorType  defaultSelector;
        public GameObject      selectorObject;
        public MeshRenderer    selector;
        public UnitObjectMove  objectActionMove;
        public Transform shoulderMaster;
        public Transform leftHand;
        public Transform rightHand;
        public Transform backpackMaster;
        public EquipmentObject backpack;
        public Transform[] driverSeats;
        public EquipmentObject weaponMelee;
        public EquipmentObject weaponRanged;
        /// <summary>
        /// Cached activeSelf of selectorObject, compared in HealthBar before toggling; OnRequest
        /// and OnReturn bring it back in line with the real object.
        /// </summary>
        public bool activeSelectorObject;
        /// <summary>
        /// These flags mirror the children's activeSelf so SetActive calls happen only on a real
        /// change; they are valid only after OnRequest has synced them.
        /// </summary>
        bool activeUnderline;
        bool activeHealthbar;
        bool activeMesh;

        /// <summary>
        /// Last health value sent to the material; -1 makes the first HealthBar call with a real
        /// value write through, and OnDeSelect resets it to force a rewrite.
        /// </summary>
        float _healthBar = -1f;
        /// <summary>
        /// Last selection strength written, either 0.5 or 0.2 once HealthBar has run; -1 forces the
        /// next write.
        /// </summary>
        float _selectedBar = -1f;
        public bool activeBox;

        public Mats.Type armorType;
        public Material selectMat;
        public Material deselectMat;
        public MeshRenderer healthBar;

        public GameObject underline;
        public enum ShowingMesh
        {
            animated,
            notAnimated,
            hiding,
        }
        /// <summary>
        /// Makes the death effects in HealthBar run once per pooled lifetime; it is cleared only in
        /// OnReturn.
        /// </summary>
        bool deathSoundPlayed;
        private ShowingMesh _showingMesh;

        public UnitBlueprint GetBlueprint()
        {
            // Indexes the blueprint array by the integer value of the unit's type, so the array
            // order has to follow the enum order.
            return UnitManager.instance.blueprints[(int)unit.type];
        }

        #region IPoolable
        public ObjectPool objectPool { get; set; }

        /// <summary>
        /// A pooled object can come back in whatever state it was left in, so the cached flags are
        /// read from the live objects here; with no box, activeBox is set to false.
        /// </summary>
        public void OnRequest()
        {
            activeSelectorObject = selectorObject.activeSelf;
            activeHealthbar = healthBar.gameObject.activeSelf;
            activeUnderline = underline.gameObject.activeSelf;
            activeMesh = mesh.activeSelf;
            if (objectActionMove.box == null)
            {
                activeBox = false;
            }
            else
            {
                activeBox = objectActionMove.box.activeSelf;
            }
        }

        /// <summary>
        /// Resets to a neutral state for reuse: deselected material, selector visible, and each
        /// equipment piece handed back to its own pool instead of staying parented under this
        /// object.
        /// </summary>
        public void OnReturn()
        {
            selector.material = deselectMat;
            selectorObject.SetActive(true);
            activeSelectorObject = true;
            if(backpack != null)
            {
                backpack.objectPool.Return(backpack.gameObject);
                backpack = null;
            }
            if (weaponMelee != null)
            {
                weaponMelee.objectPool.Return(weaponMelee.gameObject);
                weaponMelee = null;
            }
            if(weaponRanged != null)
            {
                weaponRanged.objectPool.Return(weaponRanged.gameObject);
                weaponRanged = null;
            }
            // The setter ignores a value equal to the current one, so this only changes anything
            // if the mesh was hidden or frozen.
            showingMesh = ShowingMesh.animated;

            objectActionMove.SetUnknownAnimation();
            objectActionMove.lastEdgeSituation = Patch.EdgeSituation.none;
            unit = null;
            deathSoundPlayed = false;
        }

        #endregion
        #region ISelectable
        public void OnSelect()
        {
            selector.material = selectMat;
            UpdateSelector();
        }

        public void OnDeSelect()
        {
            selector.material = deselectMat;
            UpdateSelector();
            // Clearing both caches makes the next HealthBar call rewrite both material values.
            _healthBar = -1f;
            _selectedBar = -1f;
        }

        /// <summary>
        /// Off shows underline and healthbar only for selected units; on shows the underline
        /// without the healthbar; health and spec show both.
        /// </summary>
        public void UpdateUnderline()
        {
            switch (Overlays.instance.underline)
            {
                case Overlays.UnderlineStyle.off:
                    bool active = Select.instance.selectedUnits.Contains(unit);
                    if (activeUnderline != active)
                    {
                        underline.SetActive(active);
                        activeUnderline = active;
                    }
                    if(activeHealthbar != active)
                    {
                        healthBar.gameObject.SetActive(active);
                        activeHealthbar = active;
                    }
                    break;
                case Overlays.UnderlineStyle.on:
                    if (activeUnderline == false)
                    {
                        underline.SetActive(true);
                        activeUnderline = true;
                    }
                    if (activeHealthbar == true)
                    {
                        healthBar.gameObject.SetActive(false);
                        activeHealthbar = false;
                    }
                    break;
                case Overlays.UnderlineStyle.health:
                case Overlays.UnderlineStyle.spec:
                    if (activeUnderline == false)
                    {
                        underline.SetActive(true);
                        activeUnderline = true;
                    }
                    if (activeHealthbar == false)
                    {
                        healthBar.gameObject.SetActive(true);
                        activeHealthbar = true;
                    }
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Runs the underline and icon updates first, then sets the selector material; when the
        /// style is off, an unselected unit keeps its current material.
        /// </summary>
        public void UpdateSelector()
        {
            UpdateUnderline();
            UpdateSelectorIcon();
            if (Select.instance.selectedUnits.Contains(unit))
            {   
                selector.material = selectMat;
            }
            else if(Overlays.instance.underline != Overlays.UnderlineStyle.off)
            {
                selector.material = deselectMat;
            }
            // WorkerIndex returns -1 for a unit that is not a worker of the selected building; a
            // worker is underlined and highlighted even if it is not selected itself.
            if(Select.instance.selectedBuilding != null && Select.instance.selectedBuilding.WorkerIndex(unit) != -1)
            {
                if (activeUnderline == false)
                {
                    underline.SetActive(true);
                    activeUnderline = true;
                }
                selector.material = selectMat;
            }
        }

        public Select.SelectorType GetSelectorType()
        {
            return defaultSelector;
        }
        #endregion
        #region equipment, equipmentSlots, UpdateEquipment

        /// <summary>
        /// Each slot follows the same steps: request from the blueprint pool, parented to its
        /// anchor transform, when the unit has the item and none is shown; swap it when the type
        /// differs; return it when the unit no longer has it.
        /// </summary>
        public void UpdateEquipment()
        {
            if (unit.HasEquipment(Mats.Type.backpack))
            {
                if (backpack == null)
                {
                    backpack = EquipmentManager.instance.GetBlueprint(Mats.Type.backpack).pool.Request(backpackMaster).GetComponent<EquipmentObject>();
                    // Zeroing the local rotation and position places the item exactly on the
                    // anchor, whatever transform it had in the pool.
                    backpack.transform.localRotation = Quaternion.identity;
                    backpack.transform.localPosition = Vector3.zero;
                }
            }
            else if (backpack != null)
            {
                backpack.objectPool.Return(backpack.gameObject);
                backpack = null;
            }

            Mats.Type melee = unit.MeleeWeapon();
            // Mats.Type.none is used here as the "no weapon" value.
            if(melee != Mats.Type.none)
            {
                if (weaponMelee == null)
                {
                    weaponMelee = EquipmentManager.instance.GetBlueprint(melee).pool.Request(rightHand).GetComponent<EquipmentObject>();
                    weaponMelee.transform.localRotation = Quaternion.identity;
                    weaponMelee.transform.localPosition = Vector3.zero;
                }
                // If the unit's melee type changed, for example after being given a different
                // weapon, the old object goes back to its pool and one of the new type is
                // requested.
                if(weaponMelee.type != melee)
                {
                    weaponMelee.objectPool.Return(weaponMelee.gameObject);
                    weaponMelee = EquipmentManager.instance.GetBlueprint(melee).pool.Request(rightHand).GetComponent<EquipmentObject>();
                    weaponMelee.transform.localRotation = Quaternion.identity;
                    weaponMelee.transform.localPosition = Vector3.zero;
                }
            }
            else if (weaponMelee != null)
            {
                weaponMelee.objectPool.Return(weaponMelee.gameObject);
                weaponMelee = null;
            }   

            Mats.Type ranged = unit.RangedWeapon();
            // Ranged weapon objects are shown only for persons; for any other unit, an existing
            // one is returned by the else branch.
            if (ranged != Mats.Type.none && unit.GetBlueprint().isPerson)
            {
                if (weaponRanged == null)
                {
                    // The ranged weapon is parented to the left hand, apart from the melee
                    // weapon.
                    weaponRanged = EquipmentManager.instance.GetBlueprint(ranged).pool.Request(leftHand).GetComponent<EquipmentObject>();
                    weaponRanged.transform.localRotation = Quaternion.identity;
                    weaponRanged.transform.localPosition = Vector3.zero;
                }
                if (weaponRanged.type != ranged)
                {
                    weaponRanged.objectPool.Return(weaponRanged.gameObject);
                    weaponRanged = EquipmentManager.instance.GetBlueprint(ranged).pool.Request(leftHand).GetComponent<EquipmentObject>();
                    weaponRanged.transform.localRotation = Quaternion.identity;
                    weaponRanged.transform.localPosition = Vector3.zero;
                }
            }
            else if (weaponRanged != null)
            {
                weaponRanged.objectPool.Return(weaponRanged.gameObject);
                weaponRanged = null;
            }
            // The selector icon depends on which weapons the unit carries, so it is refreshed
            // after equipment changes.
            UpdateSelectorIcon();
        }
        #endregion
        /// <summary>
        /// value is absolute hitpoints and is divided by the blueprint maximum, so 30 out of 120
        /// writes 0.25; the material is written only when the value changes.
        /// </summary>
        public void HealthBar(float value, bool selected)
        {
            if (value != _healthBar)
            {
                _healthBar = value;
                healthBar.material.SetFloat(UnitManager.hBarName, _healthBar / unit.GetBlueprint().hitpoints);
                // The flag keeps the effects to a single run: a value going 0, then 5, then 0
                // again plays them only once until OnReturn.
                if(value == 0f && deathSoundPlayed == false)
                {
                    deathSoundPlayed = true;
                    if(unit.type == Unit.Type.recruit || unit.type == Unit.Type.veteran)
                    {
                        Sound.instance.PlaySoundEffect(Sound.SoundType.soldierDie, transform.position);
                    }
                    else if (unit.type == Unit.Type.housekeeper)
                    {
                        Sound.instance.PlaySoundEffect(Sound.SoundType.housekeeperDie, transform.position);
                    }
                    // Vehicles also get an explosion effect, and their ID is removed from the
                    // ground's unit spawner.
                    if(unit.GetBlueprint().isVehicle)
                    {
                        SFXManager.instance.Kaboom(mesh.transform.position);
                        Ground.instance.unitSpawner.Remove(unit.ID);
                    }
                }
                // The selector is hidden at zero health and shown again for any nonzero value.
                bool active = value != 0f;
                if (activeSelectorObject != active)
                {
                    selectorObject.gameObject.SetActive(active);
                    activeSelectorObject = active;
                }
            }

            // Selected units get a stronger material value, 0.5, than unselected ones, 0.2,
            // written only when it changes.
            float selectedValue;
            if (selected)
            {
                selectedValue = 0.5f;
            }
            else
            {
                selectedValue = 0.2f;
            }
            if (_selectedBar != selectedValue)
            {
                _selectedBar = selectedValue;
                healthBar.material.SetFloat(UnitManager.selectedName, selectedValue);
            }
            
            
        }
        /// <summary>
        /// animated shows the mesh with the animator running, notAnimated shows it with the
        /// animator stopped, and hiding deactivates the mesh while leaving the animator as it is;
        /// the animator is optional.
        /// </summary>
        public ShowingMesh showingMesh {
            get { return _showingMesh; }
            set
            {
                // _showingMesh defaults to animated, the first enum value, so setting animated on
                // a fresh object does nothing.
                if(value == _showingMesh)
                {
                    return;
                }
                _showingMesh = value;
                switch (_showingMesh)
                {
                    case ShowingMesh.animated:
                        if (activeMesh == false)
                        {
                            mesh.SetActive(true);
                            activeMesh = true;
                        }
                        if (animator != null)
                        {
                            animator.enabled = true;
                        }
                        break;
                    case ShowingMesh.notAnimated:
                        if (activeMesh == false)
                        {
                            mesh.SetActive(true);
                            activeMesh = true;
                        }
                        if (animator != null)
                        {
                            animator.enabled = false;
                        }
                        break;
                    case ShowingMesh.hiding:
                        if (activeMesh == true)
                        {
                            mesh.SetActive(false);
                            activeMesh = false;
                        }
                        break;
                }
            }
        }
        public MeshFilter selectorMesh;
        /// <summary>
        /// Units that are not persons keep their current icon. In spec style a melee weapon takes
        /// priority over a ranged one, so a recruit carrying both gets meleeSelectors[1]; indices 0
        /// to 3 stand for housekeeper, recruit, veteran and elite.
        /// </summary>
        public void UpdateSelectorIcon()
        {
            if(unit.GetBlueprint().isPerson == false)
            {
                return;
            }
            if (Overlays.instance.underline == Overlays.UnderlineStyle.spec)
            {
                if(unit.MeleeWeapon() != Mats.Type.none)
                {
                    if (unit.type == Unit.Type.housekeeper)
                    {
                        selectorMesh.mesh = UnitManager.instance.meleeSelectors[0];
                        return;
                    }
                    else if (unit.type == Unit.Type.recruit)
                    {
                        selectorMesh.mesh = UnitManager.instance.meleeSelectors[1];
                        return;
                    }
                    else if (unit.type == Unit.Type.veteran)
                    {
                        selectorMesh.mesh = UnitManager.instance.meleeSelectors[2];
                        return;
                    }
                    else if (unit.type == Unit.Type.elite)
                    {
                        selectorMesh.mesh = UnitManager.instance.meleeSelectors[3];
                        return;
                    }
                    // A unit with a melee weapon but none of the four types returns here without
                    // any change, skipping the no-weapon icons.
                    return;
                }
                if (unit.RangedWeapon()!= Mats.Type.none)
                {
                    if (unit.type == Unit.Type.housekeeper)
                    {
                        selectorMesh.mesh = UnitManager.instance.rangedSelectors[0];
                        return;
                    }
                    else if (unit.type == Unit.Type.recruit)
                    {
                        selectorMesh.mesh = UnitManager.instance.rangedSelectors[1];
                        return;
                    }
                    else if (unit.type == Unit.Type.veteran)
                    {
                        selectorMesh.mesh = UnitManager.instance.rangedSelectors[2];
                        return;
                    }
                    else if (unit.type == Unit.Type.elite)
                    {
                        selectorMesh.mesh = UnitManager.instance.rangedSelectors[3];
                        return;
                    }
                    return;
                }
            }
            // Reached by unarmed persons in spec style and by every person in any other style.
            if (unit.type == Unit.Type.housekeeper)
            {
                selectorMesh.mesh = UnitManager.instance.noWeaponSelectors[0];
                return;
            }
            else if (unit.type == Unit.Type.recruit)
            {
                selectorMesh.mesh = UnitManager.instance.noWeaponSelectors[1];
                return;
            }
            else if (unit.type == Unit.Type.veteran)
            {
                selectorMesh.mesh = UnitManager.instance.noWeaponSelectors[2];
                return;
            }
            else if (unit.type == Unit.Type.elite)
            {
                selectorMesh.mesh = UnitManager.instance.noWeaponSelectors[3];
                return;
            }
        }
    }
}
