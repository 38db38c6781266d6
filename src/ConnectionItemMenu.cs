/*
 * Shows one logistic connection as a row with two building icons and direction arrows. The player
 * can jump the camera to either end or open the logistic menu of the connection's own building.
 * Fill decides which end is drawn on which side and stores that choice in outside, so the click
 * handlers jump to the building whose icon was clicked.
 */
using UnityEngine;

using UnityEngine.UI;
using TMPro;

namespace Brinetor
{
    public class ConnectionItemMenu : MonoBehaviour
    {
        public Connection connection;
        Mats.Type matType;

        public LogisticItemMenu logisticItemMenu;
        public Image baseBuilding, otherBuilding;
        public TextMeshProUGUI[] directions;

        private bool outside;

        /// <summary>
        /// With outSide true, connection.building is drawn as the base icon and both arrows read
        /// "-&gt;"; otherwise the ends swap and the arrows read "&lt;-". The row is activated at
        /// the end.
        /// </summary>
        public void Fill(Connection connection, Mats.Type matType, bool outSide)
        {
            this.connection = connection;
            if (outSide)
            {
                baseBuilding.sprite = BuildingManager.instance.blueprints[(int)connection.building.type].icon;
                otherBuilding.sprite = BuildingManager.instance.blueprints[(int)connection.to.type].icon;

                directions[0].text = "->";
                directions[1].text = "->";
            }
            else
            {
                otherBuilding.sprite = BuildingManager.instance.blueprints[(int)connection.building.type].icon;
                baseBuilding.sprite = BuildingManager.instance.blueprints[(int)connection.to.type].icon;

                directions[0].text = "<-";
                directions[1].text = "<-";
            }
            outside = outSide;

            this.gameObject.SetActive(true);
        }

        public void ClickAddHauler()
        {

        }

        public void ClickRemoveHauler()
        {
            
        }
        public void ClickDemolish()
        {
            logisticItemMenu.Fill(connection.building);
        }

        /// <summary>
        /// The base icon shows connection.building when outside is true and connection.to
        /// otherwise; ClickOtherBuilding mirrors this.
        /// </summary>
        public void ClickBaseBuilding()
        {
            if (outside) Ground.instance.JumpCamera(connection.building.point);
            else Ground.instance.JumpCamera(connection.to.point);
        }
        public void ClickOtherBuilding()
        {
            if (outside) Ground.instance.JumpCamera(connection.to.point);
            else Ground.instance.JumpCamera(connection.building.point);
        }
    }
}
