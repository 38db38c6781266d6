/*
 * Plays full-screen story cutscenes made of an image that fades in and out and may zoom, plus a
 * sequence of localized text lines. PlayCutscene looks a cutscene up by name, pauses the
 * simulation and enables the component. Update then advances the text and fading and handles skip
 * keys. EndCutscene restores play and carries out the cutscene's follow-up action, which may start
 * another cutscene. Init must run first so other code can reach the component through instance.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brinetor
{
    public class Cutscenes : MonoBehaviour
    {
        public static Cutscenes instance;
        [System.Serializable]
        public class Cutscene
        {
            public enum AfterAction
            {
                none,
                loadIntroMission,
                startGame,
                anotherCutscene,
                gameOver,
                gameFinished,
            }
            public string name;
            public Sprite image;
            public float zoom;
            public string[] texts;
            public float scale = 0.8f;
            public float duration;
            public float imgFadeTime = 2;
            public AudioClip audio;
            public string anotherCutsceneName;
            public bool dontStopMusic;
            public AfterAction afterAction;
        }
        public GameObject panel;
        public Image image;
        public RectTransform frame;
        public TextMeshProUGUI text;

        public Cutscene[] cutscenes;
        /// <summary>
        /// Index of the running cutscene, or -1 when none. Update indexes cutscenes with it, so the
        /// component should only be enabled through PlayCutscene.
        /// </summary>
        int selected = -1;
        float timer;

        /// <summary>
        /// Seconds per text line; it also sets the length of each cutscene.
        /// </summary>
        float textLineDuration = 6;
        float textChangeTime;
        int textIndex;

        public StartGameMenu startGameMenu;
        public GameObject gameFinished;

        public void Init()
        {
            instance = this;
        }

        public void PlayCutscene(string name)
        {
            // Names are compared exactly and the first match wins. An unknown name only logs an
            // error and leaves any running cutscene as it is.
            for (int a = 0; a < cutscenes.Length; a++)
            {
                if (cutscenes[a].name == name)
                {
                    selected = a;
                    // The image starts fully transparent, and Update fades it in.
                    image.color = new Color(1, 1, 1, 0f);
                    image.sprite = cutscenes[a].image;
                    image.SetNativeSize();
                    // frame takes the image's native size before the scale is applied.
                    frame.sizeDelta = image.rectTransform.sizeDelta;
                    image.rectTransform.localScale = new Vector3(cutscenes[a].scale, cutscenes[a].scale, cutscenes[a].scale);
                    text.text = Localize.Translate(cutscenes[a].texts[0]);
                    textIndex = 0;
                    timer = 0;
                    textChangeTime = 0;
                    enabled = true;

                    if (cutscenes[a].audio != null)
                        Sound.instance.PlayAudio(cutscenes[a].audio);

                    // Duration is overwritten from the text count, so any value set on the asset
                    // is ignored; 3 lines give 18 seconds.
                    cutscenes[a].duration = cutscenes[a].texts.Length * textLineDuration;
                    panel.SetActive(true);
                    SimManager.instance.gameSpeed = SimManager.GameSpeed.pause;
                    Music.instance.Stop();
                    return;
                }
            }

            Debug.LogError("no such cutscene " + name);
        }
        void Update()
        {
            timer += Time.deltaTime;
            textChangeTime += Time.deltaTime;

            Cutscene cutscene = cutscenes[selected];

            if (textChangeTime >= textLineDuration)
                NextText(cutscene);

            // Alpha rises over the first imgFadeTime seconds and falls over the last ones. With 18
            // seconds and a fade of 2, alpha goes from 0 to 1 over 0–2 s, stays at 1 until 16 s,
            // and reaches 0 at 18 s.
            if (timer <= cutscene.imgFadeTime)
                image.color = new Color(1, 1, 1, timer / cutscene.imgFadeTime);
            else
            if (timer >= cutscene.duration - cutscene.imgFadeTime)
                image.color = new Color(1, 1, 1, (cutscene.duration - timer) / cutscene.imgFadeTime);
            else
                image.color = Color.white;

            // zoom is added to the scale per second, so a zoom of 0.01 grows a scale of 0.8 to
            // 0.98 over 18 seconds.
            if (cutscene.zoom != 0)
            {
                float scal = image.rectTransform.localScale.x;
                scal += Time.deltaTime * cutscene.zoom;
                image.rectTransform.localScale = new Vector3(scal, scal, scal);
            }

            // EndCutscene sets selected to -1, so the input checks below must not run after it.
            if (timer >= cutscene.duration)
            {
                EndCutscene();
                return;
            }

            if (Input.GetKey(KeyCode.Escape)) // disable returning to menu after ESC
            {
                EscResponse.alreadyCalled = true;
                EndCutscene();
            }

            // A skip also adds one line's duration to timer, so the fade-out and the end stay in
            // step with the remaining lines. Once timer passes duration, the next frame ends the
            // cutscene.
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                NextText(cutscene);
                timer += textLineDuration;
            }
        }

        void NextText(Cutscene cutscene)
        {
            textIndex += 1;
            textChangeTime = 0;
            // The index is clamped, so advancing past the final line keeps showing that line.
            text.text = Localize.Translate(cutscene.texts[Mathf.Clamp(textIndex, 0, cutscene.texts.Length - 1)]);
        }
        public void EndCutscene()
        {
            if (!cutscenes[selected].dontStopMusic)
                Sound.instance.StopAudio();
            panel.SetActive(false);
            enabled = false;
            // Speed is restored to normal before the action runs; gameOver pauses it again.
            SimManager.instance.gameSpeed = SimManager.GameSpeed.normal;
            switch (cutscenes[selected].afterAction)
            {
                case Cutscene.AfterAction.loadIntroMission:
                    GameManager.instance.Clear();
                    SimManager.instance.loadSave.LoadIntroMission();
                    startGameMenu.gameObject.SetActive(false);
                    break;
                case Cutscene.AfterAction.startGame:
                    GameManager.instance.ShowStartScreen();
                    break;
                case Cutscene.AfterAction.gameOver:
                    SimManager.instance.gameSpeed = SimManager.GameSpeed.pause;
                    GameManager.instance.Clear();
                    GameManager.instance.gameView = GameManager.GameView.menu;
                    UI.instance.mainMenu.gameObject.SetActive(true);
                    break;
                case Cutscene.AfterAction.anotherCutscene:
                    // The chained cutscene sets selected itself, so this case returns before
                    // selected is cleared.
                    Cutscene nextCutscene = cutscenes[selected];
                    PlayCutscene(nextCutscene.anotherCutsceneName);
                    return;
                case Cutscene.AfterAction.gameFinished:
                    gameFinished.SetActive(true);
                    break;
                case Cutscene.AfterAction.none:
                    break;
                default:
                    Debug.Log("todo");
                    break;

            }
            selected = -1;
        }
    }
}
