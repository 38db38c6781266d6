/*
 * Scene-wide singleton, set in Awake, that ties the ground view's parts together. Prepare places
 * the ground plane, decoration blocks and building, unit and enemy spawners around a tile and
 * tells the camera it zoomed in. Recenter and JumpCamera move only the ground plane, the camera
 * and the unit and enemy spawners, and JumpCamera switches an orbital view to ground.
 */
using UnityEngine;

namespace Brinetor
{
    public class Ground : MonoBehaviour
    {
        public static Ground instance;

        /// <summary>
        /// Index of each count in Area.StartingValues().
        /// </summary>
        public enum AreaType { awakened = 0, food = 1, recruitable = 2, gems = 3, rawMaterials = 4 }

        public GroundCamera groundCam;

        public Patch patch;

        public Environs environs;

        public BuildingSpawner buildingSpawner;

        public UnitSpawner unitSpawner;

        public EnemySpawner enemySpawner;

        public Transform arrowMaster;
        public Transform bulletMaster;

        public Transform explosionMaster;
        public Transform bugmineJumpMaster;
        public Transform muzzleFlashMaster;
        public Transform promotesMaster;

        private void Awake()
        {
            instance = this;
        }

        public void Prepare(Point point)
        {

            patch.originPoint = BoxRepos(point);

            Vector3 pos = Grid.PointToVec3(point);

            environs.Repos(pos);

            buildingSpawner.Repos(pos);

            unitSpawner.Repos(pos);

            enemySpawner.Repos(pos);

            groundCam.JustZoomedIn(point);
        }

        public void Recenter(Point newCenter)
        {
            Point repoBox = BoxRepos(newCenter);

            patch.originPoint = repoBox;
        }

        /// <summary>
        /// Snaps a tile down to a multiple of reposDistance by integer division, which truncates
        /// toward zero: with 32, (70, 100) gives (64, 96) and an x of -10 gives 0.
        /// </summary>
        private Point BoxRepos(Point point)
        {
            int x = point.x / groundCam.reposDistance * groundCam.reposDistance;
            int z = point.y / groundCam.reposDistance * groundCam.reposDistance;

            Point reposedPoint = new Point(x, z);

            return reposedPoint;
        }

        public void JumpCamera(Vector3 vec)
        {
            Recenter(Grid.Vec3ToPoint(vec));
            groundCam.transform.position = vec;
            // Spawners follow the camera target's position after the camera has moved, not vec
            // itself.
            unitSpawner.Repos(groundCam.camTarget.transform.position);
            enemySpawner.Repos(groundCam.camTarget.transform.position);
            if (GameManager.instance.gameView == GameManager.GameView.orbital)
            {
                GameManager.instance.gameView = GameManager.GameView.ground;
            }
        }

        public void JumpCamera(Point point)
        {
            Recenter(point);

            groundCam.transform.position = Grid.PointToVec3(point);
            unitSpawner.Repos(groundCam.camTarget.transform.position);
            enemySpawner.Repos(groundCam.camTarget.transform.position);

            if (GameManager.instance.gameView == GameManager.GameView.orbital)
            {
                GameManager.instance.gameView = GameManager.GameView.ground;
            }
        }
    }
}
