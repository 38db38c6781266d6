/*
 * Owns the tech tree: it places each TechItem child of techOrigin into an array indexed by
 * TechType, and keeps unlock flags and progress in the sim data's tech and techProgress arrays
 * under the same index. Update evaluates each eligible item's objective at intervals, stores
 * progress, grants achievements and chains further unlocks through UnlockTech. UnlockTech sets the
 * flag, refreshes the construction menu and shows help or the objective notice, while FixedUpdate
 * refreshes the open panel. Start has to run first, because it builds techItems and sets the
 * static instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
namespace Brinetor
{
	public class Tech : MonoBehaviour
	{
		/// <summary>
		/// Each member's integer value indexes techItems and the tech and techProgress arrays, so
		/// inserting or reordering members shifts the slot that every later tech uses.
		/// </summary>
		public enum TechType
		{
			none,
			techTree,
			roads,
			lumberCamp,
			well,
			marketplace,
			barbedwire,
			constructioncamp,
			palisadeTower,
			liberateHouse,
			bows_unused,
			smallCamp,
			carpentersShop,
			fittingStation,
			enterStoneAge,
			rags,
			destroyRemainingHives,
			attackMother,
			medicine,
			archery,
			palisade,
			lumberyard,
			population20,
			arrows,
			militaryStoneAge,
			offensiveStoneAge,
			archersOnBarbedWires,
			undefined,
			demoCompleted,
			archers,
			meleeUnits,
			backpackUnits,
			cart,
			cartUnits,
			cartWithQuiver,
			cartWithBandage,
			bridges,
			firstAidStation,
			rallyPoint,
			chainRallyPoint,
			depot,
			longRoute,
			shipyard,
			raft,
			passengersOverSea,
			introBuildBridge,
			introGetToBase,
			introRegroup,
			introRegroup2,
			introAmbushOnRoad,
			introAmbushOnRoadKill,
			introWait0,
			introAttackCrawlers1,
			introWin,
			introDefeat,
			introAttackPoint1,
			introAttackSpitters1,
			introAttackCrawlers2,
			introWaitForSecondAttack,
			introWallsBreached,
			introBoardShip,
			introEscape,
			introEscapeCutscene,
			introDefeatCutscene,
			introWinCutscene,
			introAttackPoint0,
			expand,
			introSpawnGiant,
			spawnStomper,
			defeatStomper,
			gameOver,
			cutsceneWoodAge,
			mine,
			agriculture,
			thirdFloor,
			ironAge,
			junkyard,
			mediumStorage,
			vetrans,
			wastePlant,
			armory,
			garage,
			ports,
			trucks,
			barges,
			cartsInStorage,
			veteranArmor,
			warhammer,
			concreteWalls,
			armedTruck,
			truckOnBarge,
			navalRoutes,
			expandContinent,
			plasticAge,
			largeStorage,
			plasticScrap,
			elites,
			rifles,
			advancedArmory,
			ammoFactory,
			explosives,
			trucksInStorage,
			tanks,
			eliteArmor,
			destroyHive,
			electronicAge,
			electronicScrap,
			shockBatons,
			granadeLaunchers,
			hangar,
			zeppelins,
			ultimateWarrior,
			tanksOnZeppelins,
			airfield,
			nuclearAge,
			radar,
			silo,
			ballista,
			machinegun,
			cannon,
			nukeOnTruck,
			detonateNuke,
			catapult,
			cityHall,
			firingRange,
			cutsceneLibrary,
			cutsceneDecryptComp,
			cutsceneMotherDefeat,
			cutscene10NukeBoom,
			repairStation,
			employmentOffice,
			cutsceneHumanDomination,
			killMother,
			hireWorker,
			spaceAge,
			launchPad,
			fireRocket,
			destroyHivesAfterRocket,
			spaceShuttleRamp,
			spaceShuttleLaunched
		}
		public TechBoardMovement techBoard;
		[EnumGrid(3)]
		public Tech.TechType fullGameLockedBehind;
		/// <summary>
		/// These are unlocked-tech counts at which AllowedObjectives rises to 2, 3 and 4.
		/// </summary>
		public static int limitFor2Objectives = 10;
		public static int limitFor3Objectives = 30;
		public static int limitFor4Objectives = 60;
		public static Tech instance;
		public SimManager simManager;
		public TechItem[] techItems;
		public Transform techOrigin;
		public GameObject techPanel;
		public Transform objectivesList;
		public GameObject maxObjsText;
		/// <summary>
		/// This is the number of seconds of frame time between objective evaluations in Update.
		/// </summary>
		public float evaluateFreq = 1f;
		public GameObject techButtonOverlay;
		private float timer;
		/// <summary>
		/// This is the number of FixedUpdate ticks between panel refreshes.
		/// </summary>
		private int updateDelay = 20;
		/// <summary>
		/// ActiveObjectives returns this reused buffer, clearing and refilling it on each call.
		/// </summary>
		private List<TechItem> activeObjectives = new List<TechItem>();
		private int updateDelayTimer;
		private void Start()
		{
			instance = this;
			// There is one slot per TechType value, and slots without a matching child stay null,
			// so every loop over techItems checks for null.
			techItems = new TechItem[Enum.GetValues(typeof(Tech.TechType)).Length];
			for (int i = 0; i < techOrigin.childCount; i++)
			{
				TechItem component = techOrigin.GetChild(i).GetComponent<TechItem>();
				// If a second child has the same type, it overwrites the first.
				techItems[(int)component.type] = component;
			}
			techOrigin.parent.parent.localPosition = Vector3.zero;
			techOrigin.parent.GetComponent<Mask>().enabled = true;
			foreach (TechItem techItem in techItems)
			{
				if (techItem != null)
				{
					techItem.Init();
				}
			}
			// Lines are drawn in a second pass, after every item has run Init.
			foreach (TechItem techItem in techItems)
			{
				if (techItem != null)
				{
					techItem.DrawLines();
				}
			}
			techOrigin.localScale = new Vector3(0.4f, 0.4f, 0.4f);
			// The tree starts hidden; its root sits two levels above techOrigin.
			techOrigin.parent.parent.gameObject.SetActive(false);
		}
		public void Show()
		{
			foreach (TechItem techItem in techItems)
			{
				if (techItem != null)
				{
					techItem.Fill();
				}
			}
		}
		public static bool TechUnlocked(Tech.TechType type)
		{
			// Returns false instead of throwing when no sim or sim data is loaded; TechProgress
			// returns 0 in the same cases.
			if (SimManager.instance.sim == null)
			{
				return false;
			}
			if (SimManager.instance.sim.simData == null)
			{
				return false;
			}
			return SimManager.instance.sim.simData.tech[(int)type];
		}
		public static float TechProgress(Tech.TechType type)
		{
			if (SimManager.instance.sim == null)
			{
				return 0f;
			}
			if (SimManager.instance.sim.simData == null)
			{
				return 0f;
			}
			return SimManager.instance.sim.simData.techProgress[(int)type];
		}
		public void UnlockTech(Tech.TechType type)
		{
			// In the demo, the tech set as fullGameLockedBehind can never be unlocked, and
			// demoCompleted can only be unlocked in the demo.
			if (type == fullGameLockedBehind && GameManager.instance.isDemo)
			{
				return;
			}
			if (type == Tech.TechType.demoCompleted && !GameManager.instance.isDemo)
			{
				return;
			}
			simManager.sim.simData.tech[(int)type] = true;
			Construction.instance.FillConstructionMenu();
			TechItem tech = GetTech(type);
			// A tech without an objective has nothing to evaluate, so it is marked fully complete
			// at once.
			if (tech != null && tech.objective == null)
			{
				simManager.sim.simData.techProgress[(int)type] = 1f;
			}
			if (tech != null)
			{
				if (tech.help != "")
				{
					Help.instance.ShowHelp(tech.help);
				}
				if (tech.objectiveNotice)
				{
					// Keys are built as tech_<TechType name>_<suffix>; techs without an objective
					// show their name and description, while the others show the short objective,
					// the description and the long objective.
					if (tech.objective == null)
					{
						UI.instance.objectiveNoticeText.text = "<b>" + Localize.Translate("tech_" + type.ToString() + "_TechName") + "</b><br><br>" + Localize.Translate("tech_" + type.ToString() + "_Description");
					}
					else
					{
						UI.instance.objectiveNoticeText.text = "<b>" + Localize.Translate("tech_" + type.ToString() + "_ObjectiveShort") + "</b><br><br>" + Localize.Translate("tech_" + type.ToString() + "_Description") + "<br>" + Localize.Translate("tech_" + type.ToString() + "_ObjectiveLong");
					}
					UI.instance.objectiveNotice.SetActive(value: true);
				}
			}
			Show();
		}
		private void Update()
		{
			if (GameManager.instance.gameView == GameManager.GameView.none)
			{
				return;
			}
			if (GameManager.instance.gameView == GameManager.GameView.menu)
			{
				return;
			}
			if (simManager.sim == null)
			{
				return;
			}
			if (simManager.sim.simData == null)
			{
				return;
			}
			// This is set before the sim-running check, so the overlay follows the intro state on
			// every frame that reaches here.
			techButtonOverlay.SetActive(!simManager.sim.simData.isIntro);
			if (simManager.sim.SimIsRunning())
			{
				return;
			}
			if (UI.instance.AnyMenuWindowOpened())
			{
				return;
			}
			// With evaluateFreq 1, evaluation runs about once a second, and the timer restarts at
			// 0 instead of keeping any overshoot.
			timer += Time.deltaTime;
			if (timer >= evaluateFreq)
			{
				timer = 0f;
				for (int i = 0; i < techItems.Length; i++)
				{
					// Skips items with no objective, items whose intro flag differs from the
					// sim's, items with progress already at 1 or more, and locked items that are
					// not NextInLine.
					if (techItems[i] == null || techItems[i].objective == null || techItems[i].isIntro != SimManager.instance.sim.simData.isIntro || !(simManager.sim.simData.techProgress[i] < 1f) || (!simManager.sim.simData.tech[i] && !techItems[i].NextInLine()))
					{
						continue;
					}
					// Locked techs are evaluated with onlyPeek true, so ObjectiveWait does not
					// advance for them.
					float num = techItems[i].Evaluate(!simManager.sim.simData.tech[i]);
					// Progress is stored and completion is acted on only for unlocked techs whose
					// prerequisites are all unlocked.
					if (simManager.sim.simData.tech[i] && techItems[i].AllPreTechUnlocked())
					{
						simManager.sim.simData.techProgress[i] = num;
						if (num >= 1f)
						{
							if (techItems[i].achievement != "")
							{
								// A non-intro item that reaches its achievement during the intro
								// only prints its name; nothing is sent to Steam.
								if (!techItems[i].isIntro && simManager.sim.simData.isIntro)
								{
									print(techItems[i].techName);
								}
								else
								{
									SteamIntegration.instance.UnlockAchievement(techItems[i].achievement);
								}
							}
							// In the demo, completing fullGameLockedBehind's objective does not
							// chain to its next techs.
							if (GameManager.instance.isDemo && (int)fullGameLockedBehind == i)
							{
								continue;
							}
							// In the intro, every next tech unlocks automatically; outside it,
							// only hidden next techs do, and visible ones stay locked here.
							if (SimManager.instance.sim.simData.isIntro)
							{
								for (int j = 0; j < techItems[i].nextTechs.Length; j++)
								{
									UnlockTech(techItems[i].nextTechs[j]);
								}
							}
							else
							{
								for (int k = 0; k < techItems[i].nextTechs.Length; k++)
								{
									if (GetTech(techItems[i].nextTechs[k]).hidden)
									{
										UnlockTech(techItems[i].nextTechs[k]);
									}
								}
							}
						}
					}
					// A locked tech whose peek result reaches 1 unlocks itself unless its
					// objective sets dontAutocomplete.
					if (!simManager.sim.simData.tech[i] && !techItems[i].objective.dontAutocomplete && num >= 1f)
					{
						UnlockTech((Tech.TechType)i);
					}
				}
			}
		}
		private void FixedUpdate()
		{
			if (techPanel.activeSelf && simManager.SimIsLoaded())
			{
				// Counts fixed ticks only while the panel is open; with updateDelay at 20, the
				// max-objectives text and the items refresh on every 20th tick.
				updateDelayTimer++;
				if (updateDelayTimer >= updateDelay)
				{
					maxObjsText.SetActive(NumOfActiveObjectives() >= AllowedObjectives());
					Show();
					updateDelayTimer = 0;
				}
			}
		}
		public int UnlockedTechs()
		{
			int count = 0;
			// Counts every true flag, including entries such as none or techTree if they are set.
			foreach (bool unlocked in SimManager.instance.sim.simData.tech)
			{
				if (unlocked)
				{
					count++;
				}
			}
			return count;
		}
		public bool TechIsUnlocked(Tech.TechType techType)
		{
			return SimManager.instance.sim.simData.tech[(int)techType];
		}
		public int AllowedObjectives()
		{
			// For example, 35 unlocked techs is at least 30 but under 60, which gives 3.
			int num = UnlockedTechs();
			if (num >= limitFor4Objectives)
			{
				return 4;
			}
			if (num >= limitFor3Objectives)
			{
				return 3;
			}
			if (num >= limitFor2Objectives)
			{
				return 2;
			}
			return 1;
		}
		public List<TechItem> ActiveObjectives(bool includeHidden = false)
		{
			// The returned list is the shared buffer, so a later call changes any list a caller
			// still holds.
			activeObjectives.Clear();
			foreach (TechItem techItem in techItems)
			{
				// The two intro tests keep only items whose isIntro matches the sim's; hidden
				// items are included only when includeHidden is set.
				if (techItem != null && TechUnlocked(techItem.type) && TechProgress(techItem.type) < 1f && (includeHidden || !techItem.hidden) && (!simManager.sim.simData.isIntro || techItem.isIntro) && (simManager.sim.simData.isIntro || !techItem.isIntro))
				{
					activeObjectives.Add(techItem);
				}
			}
			return activeObjectives;
		}
		public int NumOfActiveObjectives()
		{
			int num = 0;
			foreach (TechItem techItem in techItems)
			{
				// Intro items are excluded as well, so while the sim is in the intro this count is
				// always 0.
				if (techItem != null && (!simManager.sim.simData.isIntro || techItem.isIntro) && (simManager.sim.simData.isIntro || !techItem.isIntro) && TechUnlocked(techItem.type) && TechProgress(techItem.type) < 1f && !techItem.isIntro && !techItem.hidden)
				{
					num++;
				}
			}
			return num;
		}
		public int NumOfUnlockableObjectives()
		{
			int num = 0;
			foreach (TechItem techItem in techItems)
			{
				// Counts the items for which CanUnlock is true, leaving out intro items, hidden
				// items and demoCompleted.
				if (techItem != null && techItem.CanUnlock() && !techItem.isIntro && !techItem.hidden && techItem.type != Tech.TechType.demoCompleted)
				{
					num++;
				}
			}
			return num;
		}
		public void FocusTech(Tech.TechType techType)
		{
			Show();
			techPanel.SetActive(value: true);
			// Every item is shifted by the focused item's position, so the focused item ends up at
			// techOrigin's local zero; the zoom is then set to 0.6.
			Vector3 localPosition = GetTech(techType).transform.localPosition;
			foreach (TechItem techItem in techItems)
			{
				if (techItem != null)
				{
					Vector3 localPosition2 = techItem.transform.localPosition;
					localPosition2.x -= localPosition.x;
					localPosition2.y -= localPosition.y;
					techItem.transform.localPosition = localPosition2;
				}
			}
			techOrigin.localScale = new Vector3(0.6f, 0.6f, 0.6f);
		}
		public TechItem GetTech(Tech.TechType techType)
		{
			foreach (TechItem techItem in techItems)
			{
				if (techItem != null && techItem.type == techType)
				{
					return techItem;
				}
			}
			// Returns null when techItems holds no item of that type.
			return null;
		}
		public void Clear()
		{
			foreach (TechItem techItem in techItems)
			{
				// Every ObjectiveWait timer is reset so waits start again from 0, and then the
				// view recenters on the techTree item.
				if (techItem != null && techItem.objective != null && techItem.objective is ObjectiveWait)
				{
					(techItem.objective as ObjectiveWait).timer = 0f;
				}
			}
			FocusTech(Tech.TechType.techTree);
		}
	}
}
