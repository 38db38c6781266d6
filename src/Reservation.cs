/*
 * Records an amount a unit has reserved at a storage building and checks whether that reservation
 * still holds.
 */
namespace Brinetor {
	public class Reservation {
		public Unit reservant;
		public int value;
		public StorageBuilding owner;

		public Reservation(Unit unit,int amount,StorageBuilding owner){
			reservant=unit;
			value=amount;
			this.owner=owner;
		}

		/// <summary>
		/// Valid only while the unit is still registered under its ID and has a deliverMats action
		/// whose target building stands at the owner's point.
		/// </summary>
		public bool IsStillValid(){
			//reservant ded
			if(UnitManager.instance.GetUnit(reservant.ID)==null){
				return false;
			}
			//reservant does not want to deliver this mats to owner
			foreach(Action action in reservant.actions){
				if(action.type==Action.Type.deliverMats){
					if((action as ActionDeliverMats).building.point==owner.point){
						return true;
					}
				}
			}
			return false;
		}
	}
}
