using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Utils = Torviza.Utilities;
using CoreSys = SBM.Shared.SceneSystem;

using SBM.Shared.Audio;
using SBM.Shared.Level;


namespace SBM.UI.Components
{
    /// <summary>
    /// Component that manages screen fading and scene transitions.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class ScreenFader : MonoBehaviour
    {
        [SerializeField] private float fadeDuration = 0.5f;
        [SerializeField] private bool fadeInOnStart = true;
        public bool IsFading { get; private set; }
        public bool FadingOutToScene => cFadeOutToScene != null;


        private Image fadeImage;
        private Color startColor;
        private Color endColor;
        private float fadeStartTime;
        private readonly Color transparent = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        private readonly Color black = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        private Coroutine cFadeOutToScene;
        private RectTransform rt;


        /// <summary>
        /// Ensures that rendering config for the canvas component is correct.
        /// </summary>
        private void EnforceCanvasConfig() {
            var canvas = GetComponent<Canvas>();
            canvas.overrideSorting = true;
            canvas.sortingOrder = 1000;
            canvas.overridePixelPerfect = true;
            canvas.pixelPerfect = true;


            // Ensure correct size of fading canvas & image.
            var rect = GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.ForceUpdateRectTransforms();
        }

        private void OnEnable() {
            EnforceCanvasConfig();
        }

        private void Awake() {
            fadeImage = GetComponent<Image>();
            rt = GetComponent<RectTransform>();
        }
        private void Start() {
            if (fadeInOnStart)
                FadeIn();
        }

        private void Update() {
            if (IsFading) {
                float progress = Mathf.Clamp01((Time.realtimeSinceStartup - fadeStartTime) / fadeDuration);

                fadeImage.enabled = true;
                fadeImage.color = Utils.Mathfx.Hermite(startColor, endColor, progress);


                // Update ScreenFader completion status.
                if (progress >= 1f) {
                    IsFading = false;

                    // Deactivate ScreenFader if it currently displays a transparent image.
                    if (endColor == transparent) gameObject.SetActive(false);
                }
            }
        }

        private void BeginFade(Color start, Color end) {
            // Ensure rect transform is configured as expected.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            transform.localScale = Vector3.one;

            // Ensure the fader is active while fading.
            gameObject.SetActive(true);

            startColor = start;
            endColor = end;
            fadeStartTime = Time.realtimeSinceStartup;
            IsFading = true;
        }

        /// <summary>
        /// Fades in the image from a the end color to a transparent color.
        /// </summary>
        [ContextMenu("Fade in")]
        public void FadeIn() { BeginFade(black, transparent); }


        /// <summary>
        /// Fades in the image from transparency to solid black.
        /// </summary>
        [ContextMenu("Fade out")]
        public void FadeOut() { BeginFade(transparent, black); }


        /// <summary>
        /// Fades out gameplay sounds and the fade image from transparency to black.
        /// After these visuals are complete, the scene is loaded.
        /// </summary>
        public void FadeOutToScene(int buildIndex) {
            if (buildIndex < 1 || buildIndex >= UnityEngine.SceneManagement.SceneManager.sceneCountInBuildSettings)
                throw new System.Exception("ScreenFader.FadeOutToScene(int buildIndex) was called with an invalid scene build index! (scene build index = " + buildIndex + ").");

            // Do nothing if screen is already fading out.
            if (cFadeOutToScene != null) return;

            CoreSys.TargetSceneIndex = buildIndex;

            // Do nothing if the target scene is already loaded.
            if (buildIndex == CoreSys.CurrentSceneIndex) return;

            Utilities.Focus.UIFocusable.ReleaseFocusedObject();

            // Check if the scene we will load is the same world. Fade back to normal music if not.
            var thisLevel = LevelSystem.CurrentLevel;
            var nextLevel = LevelSystem.GetLevelBySceneIndex(buildIndex);
            if (thisLevel == null || nextLevel == null || thisLevel.World != nextLevel.World)
                AudioSystem.FadeOutMusicVolume();

            if (!IsFading) FadeOut();
            else if (endColor != black) BeginFade(fadeImage.color, black);

            if (cFadeOutToScene != null) StopCoroutine(cFadeOutToScene);
            cFadeOutToScene = StartCoroutine(_LoadTargetScene());
        }
        /// <summary>
        /// Fades out gameplay sounds and the fade image from transparency to black.
        /// After these visuals are complete, the scene is loaded.
        /// </summary>
        public void FadeOutToScene(string sceneName) {
            int buildIndex = Torviza.Utilities.SceneHelper.BuildIndexFromName(sceneName);
            FadeOutToScene(buildIndex);
        }
        /// <summary>
        /// Fades out gameplay sounds and the fade image from transparency to black.
        /// After these visuals are complete, the scene is loaded.
        /// </summary>
        public void FadeOutToMenu() {
            FadeOutToScene("Menu");
        }


        /// <summary>
        /// Cancels FadeOutToScene(). If called when FadeOutToScene() has not yet completed, it stops
        /// the coroutine and releases the fade image to be transparent. If that operation has completed,
        /// starts fading in back to transparency.
        /// </summary>
        public void CancelFadeOutToScene() {
            // Stop loading target scene.
            if (cFadeOutToScene != null) {
                StopCoroutine(cFadeOutToScene);
                cFadeOutToScene = null;
            }



            // Start fading in.
            BeginFade(fadeImage.color, transparent);
        }


        /// <summary>
        /// Coroutine starting the scene load process and awaiting its completion. When it completes,
        /// makes ScreenFader forget the fade out operation occurred.
        /// </summary>
        private IEnumerator _LoadTargetScene() {
            yield return new WaitWhile(() => IsFading);
            
            CoreSys.LoadTargetScene();
            yield return new WaitWhile(() => CoreSys.Loading);

            cFadeOutToScene = null;
        }
    }
}
