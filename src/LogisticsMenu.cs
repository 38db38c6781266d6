/*
 * Side panel listing what a storage building holds. Start builds one normal row and one disabled
 * row per material in matOrder. Given a building, Fill puts each material in one list or the
 * other, or hides it in both when it isn't shown for that building. Fill then fits the scroll
 * window to the summed row heights.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace Brinetor
{
	public class LogisticsMenu : MonoBehaviour 
	{
		public GameObject logisticItemPrefab;
		public LogisticItemMenu[] mats;
		public GameObject disabledItemPrefab;
		public LogisticsMenuDisabled[] disabledMats;
		public Transform content;
		public Transform disabledContent;
		public TextMeshProUGUI capacityText;
		public GameObject disabledHeader;
		public RectTransform scrollWindow;
		public GameObject scroller;

		void Start()
		{
			int numOfMatsAndVehicles = MatManager.NumOfMatTypes();
			mats = new LogisticItemMenu[numOfMatsAndVehicles];
			// Position 0 is skipped in both lists, so mats[0] and disabledMats[0] stay null, and
			// Fill also starts at 1.
			for (int i1 = 1; i1 < numOfMatsAndVehicles; i1++)
			{
				Mats.Type type = MatManager.instance.matOrder[i1];
				GameObject item = Instantiate(logisticItemPrefab, content);
				// Places each new row ahead of the last two children already under content,
				// keeping matOrder sequence.
				item.transform.SetSiblingIndex(content.childCount - 3);
				var itemScript = item.GetComponent<LogisticItemMenu>();
				itemScript.Init(type);
				mats[i1] = itemScript;
			}
			disabledMats = new LogisticsMenuDisabled[numOfMatsAndVehicles];
			for (int i1 = 1; i1 < numOfMatsAndVehicles; i1++)
			{
				Mats.Type type = MatManager.instance.matOrder[i1];
				GameObject item = Instantiate(disabledItemPrefab, disabledContent);
				var itemScript = item.GetComponent<LogisticsMenuDisabled>();
				itemScript.Init(type);
				disabledMats[i1] = itemScript;
			}
		}

		public void Fill(StorageBuilding storageBuilding)
		{
			BuildingBlueprint blue = storageBuilding.GetBlueprint();
			capacityText.text = string.Format("{0} {1}/{2}", Localize.Translate("Storage capacity:"), storageBuilding.storage.TotalNumOfMats(), blue.storageCapacity);

			bool anyDisabled = false;
			float height = 0f;
			for(int i = 1; i < mats.Length; i++)
			{
				// Rows are indexed by position in matOrder, but the storage enabled array is
				// indexed by the material type itself.
				var matOrder = MatManager.instance.matOrder[i];
				if(MatManager.ShowMatDisabledToo(matOrder, storageBuilding))
				{
					if(storageBuilding.storage.enabled[(int)matOrder])
					{
						if(!mats[i].gameObject.activeSelf)
						{
							mats[i].gameObject.SetActive(true);
						}
						// Only enabled rows add height; disabled rows sit in their own list.
						height += mats[i].Fill(storageBuilding);
						disabledMats[i].gameObject.SetActive(false);
					}
					else
					{
						mats[i].gameObject.SetActive(false);
						disabledMats[i].Fill(storageBuilding);
						if(!disabledMats[i].gameObject.activeSelf)
						{
							disabledMats[i].gameObject.SetActive(true);
						}
						anyDisabled = true;
					}
				}
				else
				{
					mats[i].gameObject.SetActive(false);
					disabledMats[i].gameObject.SetActive(false);
				}
			}
			// The window is 430 wide and grows with the rows up to 350 high, after which the
			// scroller appears; e.g. rows totalling 500 give a 350-high window with scrolling.
			if(height < 350)
			{
				scrollWindow.sizeDelta = new Vector2(430f, height);
				scroller.SetActive(false);
			}
			else
			{
				scrollWindow.sizeDelta = new Vector2(430f, 350f);
				scroller.SetActive(true);
			}

			disabledHeader.SetActive(anyDisabled);
			disabledContent.gameObject.SetActive(anyDisabled);
		}
	}
}
