/*
 * Declares the material types and converts between vehicle materials and the matching unit types.
 * Each material's position in Type is cast to an array index, with none at 0, so the order of
 * entries matters.
 */
using UnityEngine;

namespace Brinetor {
	//materials definition class
	public class Mats{
		public enum Type{
			none,
			wood,
			water,
			rags,
			backpack,
			woodenBat,
			bow,
			quiver,
			bandage,
			cart,
			raft,
			stone,
			food,
			waste,
			metalScrap,
			veteranArmor,
			rifle,
			ammoBox,
			eliteArmor,
			warhammer,
			granadeLauncher,
			shockBaton,
			explosives,
			plasticScrap,
			electronicScrap,
			truck,
			barge,
			baloon,
			zeppelin,
			tank
		}

		/// <summary>
		/// Only the seven vehicle materials map to a unit; any other material, including none,
		/// gives Unit.Type.none.
		/// </summary>
		public static Unit.Type MatToVehicle(Type matType){
			if(matType==Type.cart){
				return Unit.Type.cart;
			}
			if(matType==Type.raft){
				return Unit.Type.raft;
			}
			if(matType==Type.truck){
				return Unit.Type.truck;
			}
			if(matType==Type.barge){
				return Unit.Type.barge;
			}
			if(matType==Type.baloon){
				return Unit.Type.baloon;
			}
			if(matType==Type.zeppelin){
				return Unit.Type.zeppelin;
			}
			if(matType==Type.tank){
				return Unit.Type.tank;
			}
			return Unit.Type.none;
		}

		/// <summary>
		/// Inverse of MatToVehicle for the same seven types, and any other unit gives Type.none.
		/// </summary>
		public static Type VehicleToMat(Unit.Type vehicleType){
			if(vehicleType==Unit.Type.cart){
				return Type.cart;
			}
			if(vehicleType==Unit.Type.raft){
				return Type.raft;
			}
			if(vehicleType==Unit.Type.truck){
				return Type.truck;
			}
			if(vehicleType==Unit.Type.barge){
				return Type.barge;
			}
			if(vehicleType==Unit.Type.baloon){
				return Type.baloon;
			}
			if(vehicleType==Unit.Type.zeppelin){
				return Type.zeppelin;
			}
			if(vehicleType==Unit.Type.tank){
				return Type.tank;
			}
			return Type.none;
		}
	}
}
