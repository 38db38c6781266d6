/*
 * Scene-wide hub for the orbital view. Start publishes the instance, and the two view methods
 * switch between the menu camera with clouds and the orbital camera, which also resets the earth's
 * rotation.
 */
using UnityEngine;

namespace Brinetor
{
    public class Orbital : MonoBehaviour
    {
        public static Orbital instance;
        public EarthClouds earthClouds;
        public Transform earthSphere;
        public GameObject menuCamera;
        public OrbitalCamera orbitalCamera;

        /// <summary>
        /// Shader property ID, looked up once when the class loads.
        /// </summary>
        public static int rallyLineStretch = Shader.PropertyToID("_Stretch");

        void Start()
        {
            instance = this;
        }

        public void SetMenuView()
        {
            orbitalCamera.gameObject.SetActive(false);
            earthClouds.gameObject.SetActive(true);
            menuCamera.SetActive(true);
        }

        public void SetOrbitalView()
        {
            earthClouds.gameObject.SetActive(false);
            menuCamera.SetActive(false);
            orbitalCamera.gameObject.SetActive(true);
            earthSphere.rotation = Quaternion.Euler(-90f, 0f, 0f);
        }
    }
}
