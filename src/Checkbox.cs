/*
 * Toggles a checked flag on click and swaps the box sprite to match.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor{
	public class Checkbox : MonoBehaviour{
		public Sprite offSprite;
		public Sprite onSprite;
		public Image box;
		/// <summary>
		/// Changed only through isChecked, so the sprite is refreshed with every change.
		/// </summary>
		private bool _isChecked=false;
		public bool isChecked{
			set{_isChecked=value;UpdateGraphic();}
			get{return _isChecked;}
		}

		public void Click(){
			isChecked=!isChecked;
		}
		
		public void UpdateGraphic(){
			if(_isChecked){
				box.sprite=onSprite;
			}else{
				box.sprite=offSprite;
			}
		}
	}
}
