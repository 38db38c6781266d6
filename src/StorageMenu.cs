/*
 * Builds one menu row per material type. Fill sets the rows either from stored amounts in a
 * container, or from delivered versus required amounts at a construction site. Start must run
 * before either Fill.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
public class StorageMenu : MonoBehaviour
{
	public GameObject matItemPrefab;
	public MatItemMenu [] mats;
	public Transform content;
	void Start()
	{
		int num = MatManager.NumOfMatTypes ();
		mats = new MatItemMenu [num];
		// Index 0 is skipped, so mats[0] stays null and every loop here starts at 1. Rows stay
		// indexed by the material's numeric type.
		for (int i = 1; i < num; i++) {
			GameObject go = GameObject.Instantiate (matItemPrefab, content);
			MatItemMenu mat = go.GetComponent<MatItemMenu> ();
			mat.Init ((Mats.Type)i);
			mats [i] = mat;
		}
	}
	public void Fill(MatContainer matContainer)
	{
		for (int i = 1; i < mats.Length; i++) {
			mats [i].Fill (matContainer.NumOfMats (i, MatContainer.MatAmountParam.stored));
		}
	}
	public void Fill(ConstructionSite constructionSite)
	{
		BuildingBlueprint blueprint = BuildingManager.instance.blueprints [(int)constructionSite.building.type];
		for (int i = 1; i < mats.Length; i++) {
			mats [i].Fill (constructionSite.delivered [i], blueprint.ConstructionMaterials(constructionSite.building.point) [i]);
		}
	}
}
}
