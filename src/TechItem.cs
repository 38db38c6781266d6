/*
 * Drives one card of the tech tree. Init builds one connector plug per next tech, reusing
 * plugPrefab for the first and cloning it for the rest. Fill decides whether the card shows, based
 * on intro or demo mode, the hidden flag and the unlock chain, and then sets texts, colors and
 * plug lines from the tech's progress. DrawLines and ProgressBar stretch the plug lines toward
 * linked cards' linehooks. CanUnlock gates unlocking on free objective slots and finished
 * prerequisites. Init must run before Fill, DrawLines and ProgressBar, because they index the plug
 * arrays it allocates.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
	public class TechItem : MonoBehaviour
	{
		public void Init()
		{
			// Links a TechObjective on the same object back to this item when one is present.
			this.objective = base.GetComponent<TechObjective>();
			if (this.objective != null)
			{
				this.objective.tech = this;
			}
			// All four plug arrays have nextTechs' length, and index i of each refers to the plug
			// for nextTechs[i].
			this.plugRects1 = new RectTransform[this.nextTechs.Length];
			this.plugImgs1 = new Image[this.nextTechs.Length];
			this.plugRects2 = new RectTransform[this.nextTechs.Length];
			this.plugKnobImgs = new Image[this.nextTechs.Length];
			// With no next techs the prefab plug is hidden. Otherwise it becomes plug 0 at the
			// first anchor.
			if (this.nextTechs.Length == 0)
			{
				this.plugPrefab.SetActive(false);
			}
			else
			{
				this.plugs.Add(this.plugPrefab);
				this.plugPrefab.transform.localPosition = this.PlugAnchor(0) + TechItem.plugAnchorOffset;
				// The plug's children are read as 0 for the base line (rect and image), 1 for the
				// progress line and 2 for the knob image.
				this.plugRects1[0] = this.plugs[0].transform.GetChild(0).GetComponent<RectTransform>();
				this.plugRects2[0] = this.plugs[0].transform.GetChild(1).GetComponent<RectTransform>();
				this.plugImgs1[0] = this.plugs[0].transform.GetChild(0).GetComponent<Image>();
				this.plugKnobImgs[0] = this.plugs[0].transform.GetChild(2).GetComponent<Image>();
			}
			if (this.nextTechs.Length > 1)
			{
				// Extra plugs are cloned under plugMaster. Plugs leading to hidden techs are still
				// created, only deactivated, so indices stay aligned with nextTechs.
				for (int i = 1; i < this.nextTechs.Length; i++)
				{
					TechItem tech = Tech.instance.GetTech(this.nextTechs[i]);
					GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.plugPrefab, this.plugMaster);
					gameObject.transform.localPosition = this.PlugAnchor(i) + TechItem.plugAnchorOffset;
					this.plugs.Add(gameObject);
					this.plugRects1[i] = this.plugs[i].transform.GetChild(0).GetComponent<RectTransform>();
					this.plugRects2[i] = this.plugs[i].transform.GetChild(1).GetComponent<RectTransform>();
					this.plugImgs1[i] = this.plugs[i].transform.GetChild(0).GetComponent<Image>();
					this.plugKnobImgs[i] = this.plugs[i].transform.GetChild(2).GetComponent<Image>();
					if (tech.hidden)
					{
						gameObject.SetActive(false);
					}
				}
			}
			// The help button appears only when a help key is set.
			this.helpButton.SetActive(this.help != "");
		}

		private void Update()
		{
			if (this.unlockButton.activeSelf)
			{
				// Alpha pulses between 0.25 and 1.25 on a sine of ten radians per second, so one
				// cycle takes about 0.63 seconds.
				this.unlockTextColor.a = Mathf.Sin(Time.timeSinceLevelLoad * 10f) * 0.5f + 0.75f;
				this.unlockTextImg.color = this.unlockTextColor;
			}
			// An unlocked but unfinished tech pulses its checkmark and shows the active-objective
			// popup. Every other state resets it to white with the unlocked popup on every frame.
			if (Tech.TechUnlocked(this.type) && Tech.TechProgress(this.type) < 1f)
			{
				this.unlockTextColor.a = Mathf.Sin(Time.timeSinceLevelLoad * 10f) * 0.5f + 0.75f;
				this.checkmark.color = this.unlockTextColor;
				this.checkMarkPopup.SetPopupText(this.popupActiveObjective);
				return;
			}
			this.checkmark.color = Color.white;
			this.checkMarkPopup.SetPopupText(this.popupUnlocked);
		}

		/// <summary>
		/// Passes only when a free objective slot exists, this tech is not yet set in simData.tech,
		/// and every visible non-intro parent listing it in nextTechs is unlocked with progress 1.
		/// A tech with no such parent passes that last check.
		/// </summary>
		public bool CanUnlock()
		{
			if (Tech.instance.AllowedObjectives() <= Tech.instance.NumOfActiveObjectives())
			{
				return false;
			}
			// simData.tech is indexed by the enum value, so TechType values must stay within its
			// length.
			if (SimManager.instance.sim.simData.tech[(int)this.type])
			{
				return false;
			}
			foreach (TechItem techItem in Tech.instance.techItems)
			{
				if (!(techItem == null))
				{
					if (!techItem.isIntro)
					{
						foreach (Tech.TechType techType in techItem.nextTechs)
						{
							if (techType == this.type && !techItem.hidden)
							{
								if (!Tech.TechUnlocked(techItem.type))
								{
									return false;
								}
								if (Tech.TechProgress(techItem.type) < 1f)
								{
									return false;
								}
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Runs the same prerequisite scan as CanUnlock, without the slot check and the
		/// already-owned check.
		/// </summary>
		public bool AllPreTechUnlocked()
		{
			foreach (TechItem techItem in Tech.instance.techItems)
			{
				if (!(techItem == null))
				{
					if (!techItem.isIntro)
					{
						foreach (Tech.TechType techType in techItem.nextTechs)
						{
							if (techType == this.type && !techItem.hidden)
							{
								if (!Tech.TechUnlocked(techItem.type))
								{
									return false;
								}
								if (Tech.TechProgress(techItem.type) < 1f)
								{
									return false;
								}
							}
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// True when the tech is not owned yet and some visible parent of the current mode (intro
		/// or main, matching simData.isIntro) is unlocked, whatever that parent's progress.
		/// </summary>
		public bool NextInLine()
		{
			if (SimManager.instance.sim.simData.tech[(int)this.type])
			{
				return false;
			}
			foreach (TechItem techItem in Tech.instance.techItems)
			{
				if (!(techItem == null))
				{
					if (SimManager.instance.sim.simData.isIntro == techItem.isIntro)
					{
						foreach (Tech.TechType techType in techItem.nextTechs)
						{
							if (techType == this.type && !techItem.hidden && Tech.TechUnlocked(techItem.type))
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// First check: the card is visible if any visible, unlocked, non-intro parent points to
		/// it.
		/// </summary>
		public bool VisibleInTree()
		{
			foreach (TechItem techItem in Tech.instance.techItems)
			{
				if (!(techItem == null))
				{
					if (!techItem.isIntro)
					{
						foreach (Tech.TechType techType in techItem.nextTechs)
						{
							if (techType == this.type && !techItem.hidden && Tech.TechUnlocked(techItem.type))
							{
								return true;
							}
						}
					}
				}
			}
			// Otherwise it walks breadth-first over descendants, starting at this tech, and
			// returns true as soon as one is unlocked or next in line. For example, with A→B→C and
			// only C unlocked, A's walk queues B and then finds C. The outer loop handles at most
			// techItems.Length entries, which caps the walk.
			List<Tech.TechType> list = new List<Tech.TechType>();
			list.Add(this.type);
			for (int k = 0; k < Tech.instance.techItems.Length; k++)
			{
				if (list.Count <= 0)
				{
					break;
				}
				TechItem tech = Tech.instance.GetTech(list[0]);
				for (int l = 0; l < tech.nextTechs.Length; l++)
				{
					if (Tech.instance.TechIsUnlocked(tech.nextTechs[l]))
					{
						return true;
					}
					// techItems is indexed by the enum value here, so the array must be ordered by
					// TechType.
					if (Tech.instance.techItems[(int)tech.nextTechs[l]].NextInLine())
					{
						return true;
					}
					if (!list.Contains(tech.nextTechs[l]))
					{
						list.Add(tech.nextTechs[l]);
					}
				}
				list.RemoveAt(0);
			}
			return false;
		}

		/// <summary>
		/// For each next tech, stretches plugRects1[i] from this plug's anchor to every non-intro
		/// card of that type, stopping 30 units short of its linehook. The anchor is the plug's
		/// local offset added to plugMaster's world position.
		/// </summary>
		public void DrawLines()
		{
			for (int i = 0; i < this.nextTechs.Length; i++)
			{
				for (int j = 0; j < Tech.instance.techItems.Length; j++)
				{
					if (!(Tech.instance.techItems[j] == null) && !Tech.instance.techItems[j].isIntro && Tech.instance.techItems[j].type == this.nextTechs[i])
					{
						Vector3 vector = this.plugMaster.transform.position + this.PlugAnchor(i) + TechItem.plugAnchorOffset;
						this.DrawLine(vector, Tech.instance.techItems[j].linehook.position, this.plugRects1[i], 30f);
					}
				}
			}
		}

		/// <summary>
		/// Progress 0 hides every progress line. Otherwise each plugRects2 line runs from the plug
		/// toward the target's linehook for that fraction of the distance, so 0.5 reaches halfway.
		/// </summary>
		public void ProgressBar(float progress)
		{
			for (int i = 0; i < this.nextTechs.Length; i++)
			{
				if (progress == 0f)
				{
					this.plugRects2[i].gameObject.SetActive(false);
				}
				else
				{
					this.plugRects2[i].gameObject.SetActive(true);
					for (int j = 0; j < Tech.instance.techItems.Length; j++)
					{
						if (!(Tech.instance.techItems[j] == null) && Tech.instance.techItems[j].type == this.nextTechs[i])
						{
							Vector3 position = this.plugs[i].transform.position;
							Vector3 vector = Tech.instance.techItems[j].linehook.position - position;
							this.DrawLine(position, position + vector * progress, this.plugRects2[i], 30f);
						}
					}
				}
			}
		}

		/// <summary>
		/// Centers the rect between the two points and rotates it to the segment's angle. Its width
		/// is the world distance divided by the canvas scale factor and the tech board's x scale,
		/// minus shorten. For example, 200 units at scale 2 and board scale 1 gives 100, minus 30
		/// leaves 70.
		/// </summary>
		public void DrawLine(Vector3 start, Vector3 end, RectTransform rectTransform, float shorten = 0f)
		{
			rectTransform.position = (start + end) / 2f;
			Vector3 span = end - start;
			float z = Mathf.Atan2(span.y, span.x) * Mathf.Rad2Deg;
			rectTransform.rotation = Quaternion.Euler(0f, 0f, z);
			float scale = UI.instance.uiCanvas.scaleFactor;
			float width = span.magnitude / scale / Tech.instance.techBoard.origin.localScale.x;
			rectTransform.sizeDelta = new Vector2(width - shorten, rectTransform.sizeDelta.y);
		}

		/// <summary>
		/// Refreshes the whole card, and returns without changes while Tech or the sim is not
		/// ready. _gameObjectActive mirrors the object's active state, so SetActive runs only when
		/// that state changes.
		/// </summary>
		public void Fill()
		{
			if (Tech.instance == null)
			{
				return;
			}
			if (!SimManager.instance.SimIsLoaded())
			{
				return;
			}
			// The card hides when its intro flag does not match the sim's mode. It also hides for
			// the demo-completed tech outside the demo, for the full-game-locked tech and non-demo
			// techs inside the demo, and for hidden techs.
			if (SimManager.instance.sim.simData.isIntro && !this.isIntro)
			{
				if (this._gameObjectActive)
				{
					this._gameObjectActive = false;
					base.gameObject.SetActive(false);
				}
				return;
			}
			if (!SimManager.instance.sim.simData.isIntro && this.isIntro)
			{
				if (this._gameObjectActive)
				{
					this._gameObjectActive = false;
					base.gameObject.SetActive(false);
				}
				return;
			}
			if (!GameManager.instance.isDemo && this.type == Tech.TechType.demoCompleted)
			{
				if (this._gameObjectActive)
				{
					this._gameObjectActive = false;
					base.gameObject.SetActive(false);
				}
				return;
			}
			if (GameManager.instance.isDemo && this.type == Tech.instance.fullGameLockedBehind)
			{
				if (this._gameObjectActive)
				{
					this._gameObjectActive = false;
					base.gameObject.SetActive(false);
				}
				return;
			}
			if (GameManager.instance.isDemo && !this.isDemo)
			{
				if (this._gameObjectActive)
				{
					this._gameObjectActive = false;
					base.gameObject.SetActive(false);
				}
				return;
			}
			if (this.hidden)
			{
				if (this._gameObjectActive)
				{
					this._gameObjectActive = false;
					base.gameObject.SetActive(false);
				}
				return;
			}
			// A locked tech stays on screen only while VisibleInTree finds a route to it.
			bool unlocked = Tech.TechUnlocked(this.type);
			bool visible = this.VisibleInTree();
			if (!unlocked && !visible)
			{
				if (this._gameObjectActive)
				{
					this._gameObjectActive = false;
					base.gameObject.SetActive(false);
				}
				return;
			}
			bool canUnlock = this.CanUnlock();
			if (!this._gameObjectActive)
			{
				this._gameObjectActive = true;
				base.gameObject.SetActive(true);
			}
			this.nameText.text = Localize.Translate("tech_" + this.type.ToString() + "_TechName");
			this.descText.text = Localize.Translate("tech_" + this.type.ToString() + "_Description");
			if (unlocked)
			{
				this.unlockButton.SetActive(false);
			}
			else
			{
				// A locked tech shows its unlock button only if CanUnlock passes.
				this.unlockButton.SetActive(canUnlock);
			}
			// Objective texts appear only when there is an objective and the tech is either
			// unlocked or unlockable.
			if (this.objective == null || (!unlocked && !canUnlock))
			{
				this.objSeparator.SetActive(false);
				this.objText1.gameObject.SetActive(false);
				this.objText2.gameObject.SetActive(false);
			}
			else
			{
				this.objSeparator.SetActive(true);
				this.objText1.gameObject.SetActive(true);
				this.objText2.gameObject.SetActive(true);
				float shownProgress = Tech.TechProgress(this.type);
				// A single-count objective, or one with hidePercentage, shows only the short text.
				// Otherwise progress is floored to a percent, so 0.456 shows 45%. Unlike ToString,
				// the value is not clamped here.
				if (this.objective.intValue == 1 || this.objective.hidePercentage)
				{
					this.objText1.text = Localize.Translate("tech_" + this.type.ToString() + "_ObjectiveShort");
				}
				else
				{
					this.objText1.text = string.Format("{0} - {1}%", Localize.Translate("tech_" + this.type.ToString() + "_ObjectiveShort"), Mathf.FloorToInt(shownProgress * 100f));
				}
				this.objText2.text = Localize.Translate("tech_" + this.type.ToString() + "_ObjectiveLong");
			}
			float progress = Tech.TechProgress(this.type);
			if (progress >= 1f)
			{
				this.checkmark.sprite = this.checkMarkOn;
			}
			else
			{
				this.checkmark.sprite = this.checkMarkOff;
			}
			// When locked, the panel, checkmark, base lines and knobs turn gray and progress lines
			// hide. Each base line shows only if its target is VisibleInTree.
			if (!unlocked)
			{
				this.panelImg.color = TechItem.grayedOut;
				this.checkmark.color = TechItem.grayedOut;
				this.checkMarkPopup.SetPopupText(this.popupLocked);
				for (int i = 0; i < this.nextTechs.Length; i++)
				{
					this.plugImgs1[i].color = TechItem.grayedOut;
					this.plugImgs1[i].gameObject.SetActive(Tech.instance.GetTech(this.nextTechs[i]).VisibleInTree());
				}
				foreach (RectTransform rectTransform in this.plugRects2)
				{
					rectTransform.gameObject.SetActive(false);
				}
                foreach (Image image in this.plugKnobImgs)
                {
					image.color = TechItem.grayedOut;
				}
			}
			else
			{
				this.panelImg.color = Color.white;
				this.checkmark.color = Color.white;
				// When unlocked with no progress, base lines are gray, knobs white and progress
				// lines hidden. The method returns before ProgressBar.
				if (progress == 0f)
				{
					foreach (Image image2 in this.plugImgs1)
					{
						image2.color = TechItem.grayedOut;
						image2.gameObject.SetActive(true);
					}
					foreach (RectTransform rectTransform2 in this.plugRects2)
					{
						rectTransform2.gameObject.SetActive(false);
					}
					foreach (Image image3 in this.plugKnobImgs)
					{
						image3.color = Color.white;
					}
					return;
				}
				// While in progress, base lines stay gray and the progress lines are shown, and
				// ProgressBar below sizes them.
				if (progress < 1f)
				{
					foreach (Image image4 in this.plugImgs1)
					{
						image4.color = TechItem.grayedOut;
						image4.gameObject.SetActive(true);
					}
					foreach (RectTransform rectTransform3 in this.plugRects2)
					{
						rectTransform3.gameObject.SetActive(true);
					}
					foreach (Image image5 in this.plugKnobImgs)
					{
						image5.color = Color.white;
					}
				}
				else
				{
					// When finished, base lines turn white and progress lines hide.
					foreach (Image image6 in this.plugImgs1)
					{
						image6.color = Color.white;
						image6.gameObject.SetActive(true);
					}
					foreach (RectTransform rectTransform4 in this.plugRects2)
					{
						rectTransform4.gameObject.SetActive(false);
					}
					foreach (Image image7 in this.plugKnobImgs)
					{
						image7.color = Color.white;
					}
				}
			}
			if (progress > 0f && progress < 1f)
			{
				this.ProgressBar(progress);
			}
		}

		/// <summary>
		/// Unlocks the tech, closes the tech panel and sets Select.suspendSelection, then shows
		/// this tech's help if it has any.
		/// </summary>
		public void Unlock()
		{
			Tech.instance.UnlockTech(this.type);
			Tech.instance.techPanel.SetActive(false);
			Select.suspendSelection = true;
			if (this.help != "")
			{
				Help.instance.ShowHelp(this.help);
			}
		}

		/// <summary>
		/// A tech with no objective counts as complete (1). Otherwise the objective decides, with
		/// onlyPeek passed through.
		/// </summary>
		public float Evaluate(bool onlyPeek)
		{
			if (this.objective == null)
			{
				return 1f;
			}
			return this.objective.Evaluate(onlyPeek);
		}

		/// <summary>
		/// Returns an empty string without an objective, otherwise the short objective text. A
		/// clamped, floored percent is added unless the objective is single-count or hides it.
		/// </summary>
		public override string ToString()
		{
			if (this.objective == null)
			{
				return "";
			}
			if (this.objective.intValue != 1 && !this.objective.hidePercentage)
			{
				return string.Format("{0} - {1}%", Localize.Translate("tech_" + this.type.ToString() + "_ObjectiveShort"), Mathf.FloorToInt(Mathf.Clamp(Tech.TechProgress(this.type), 0f, 1f) * 100f));
			}
			return Localize.Translate("tech_" + this.type.ToString() + "_ObjectiveShort");
		}

		/// <summary>
		/// Stacks plugs downward by plugSeparation, starting half the stack height above center.
		/// For example, three plugs at 40 give y 60, 20 and -20, and plugAnchorOffset's -20 turns
		/// them into a centered 40, 0, -40.
		/// </summary>
		public Vector3 PlugAnchor(int index)
		{
			float y = (float)this.nextTechs.Length * this.plugSeparation / 2f - (float)index * this.plugSeparation;
			return new Vector3(0f, y);
		}

		/// <summary>
		/// Closes the tech panel before showing this tech's help.
		/// </summary>
		public void ClickHelp()
		{
			Tech.instance.techPanel.SetActive(false);
			Help.instance.ShowHelp(this.help);
		}

		/// <summary>
		/// Also serves as the index into simData.tech and techItems.
		/// </summary>
		[EnumGrid(3)]
		public Tech.TechType type;

		public string techName;

		[TextArea(5, 10)]
		public string description;

		public string help;

		public string achievement;

		public bool isIntro;

		public bool isDemo;

		public bool hidden;

		public bool objectiveNotice;

		/// <summary>
		/// Techs this one leads to. It sets the plug count and is read by every tree scan.
		/// </summary>
		[EnumGrid(3)]
		public Tech.TechType[] nextTechs;

		public TechObjective objective;

		public TextMeshProUGUI nameText;

		public TextMeshProUGUI descText;

		public GameObject objSeparator;

		public TextMeshProUGUI objText1;

		public TextMeshProUGUI objText2;

		public GameObject unlockButton;

		public Image unlockTextImg;

		public Image checkmark;

		public MenuPopup checkMarkPopup;

		public RectTransform plugMaster;

		public GameObject plugPrefab;

		/// <summary>
		/// Plug objects in nextTechs order, appended to by Init.
		/// </summary>
		public List<GameObject> plugs;

		public RectTransform[] plugRects1;

		public Image[] plugImgs1;

		public RectTransform[] plugRects2;

		public Image[] plugKnobImgs;

		public float plugSeparation = 40f;

		public GameObject helpButton;

		public Transform linehook;

		public Image panelImg;

		public string popupUnlocked;

		public string popupActiveObjective;

		public string popupLocked;

		public Sprite checkMarkOn;

		public Sprite checkMarkOff;

		/// <summary>
		/// Gray at 60% alpha, used for locked or unfilled parts.
		/// </summary>
		public static Color grayedOut = new Color(0.6f, 0.6f, 0.6f, 0.6f);

		public static Vector3 plugAnchorOffset = new Vector3(0f, -20f, 0f);

		/// <summary>
		/// Starts true, so the first Fill that hides the card calls SetActive(false).
		/// </summary>
		private bool _gameObjectActive = true;

		/// <summary>
		/// Shared by the unlock-text pulse and the checkmark pulse in Update.
		/// </summary>
		private Color unlockTextColor = Color.white;
	}
}
