/*
 * Describes a material link from one storage building to another; the target point is serialized
 * while the building references are not. Links are compared by source point, target point and
 * material.
 */
using System;
using UnityEngine;

namespace Brinetor
{
    [Serializable]
    public class Connection
    {
        //FromBuilding
        [NonSerialized] public StorageBuilding building;

        //ToBuilding
        [NonSerialized] public StorageBuilding to;
        /// <summary>
        /// Serialized copy of the target's point, since the target building itself is not saved.
        /// </summary>
        public Point toPoint;

        public Mats.Type matType;

        /// <summary>
        /// Mixes source point, target point and material; different links can collide, so
        /// SameConnections compares the fields themselves.
        /// </summary>
        public override int GetHashCode()
        {
            return building.point.GetHashCode() * toPoint.GetHashCode() + (int)matType;
        }

        public Connection(StorageBuilding building, StorageBuilding to, Mats.Type mat)
        {
            // Only logs the missing target; the constructor goes on to read to.point.
            if (to == null)
                Debug.Log("no to building");
            
            this.building = building;
            this.to = to;
            this.toPoint = to.point;
            this.matType = mat;            
        }

        public static bool SameConnections(Connection a, Connection b)
        {
            // object.Equals compares the points through their Equals and treats two nulls as
            // equal; both links need building set, since it is not serialized.
            if (object.Equals(a.building.point, b.building.point) && object.Equals(a.toPoint, b.toPoint) && a.matType == b.matType)
                return true;

            return false;
        }
    }
}
