using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Briteto
{
    /// <summary>
    /// Cross-fades sky colours, parallax layers and suns between themed world backdrops, indexed by
    /// the integer value of FlipperLevelManager.LevelTheme into worldData.
    /// </summary>
    public class FlipperBackgroundManager : MonoBehaviour
    {
        #region Initiliasation

        public GameObject Sky;                              //Sky sphere parent
        private Material skyMaterial;                       //Sky material for changing the shader colours
        private GameObject paralaxGroup;                    //The paralax parent for the current world
        private GameObject paralaxGroup2;                   //Second paralax slightly moves faster!
        public WorldBackgroundData[] worldData;             //Data containing the world reference and colours for sky

        /// <summary>
        /// Holds the theme whose objects are still active, so only that theme's parallax and suns
        /// are faded out and disabled on the next change.
        /// </summary>
        private int prevThemeIndex;                         //Used for performant disabling of objects!
        private Character fox;                              //A reference to the fox, required for World 2 glow!

        public GameObject World02_FoxGlow;                  //The fox glow, attached to the fox transform

        public static FlipperBackgroundManager Instance { get; set; }

        int currentThemeIndex;

        void Awake()
        {
            // Last instance to wake wins; other classes reach this manager through Instance rather
            // than a scene reference.
            Instance = this;

            // The first material on this object is taken as the sky shader that owns the _Color1
            // and _Color2 gradient colours.
            skyMaterial = HelperFunctions.GetMaterials(gameObject)[0];
        }

        /// <summary>
        /// Runs after every Awake, so FlipperManager.Instance is expected to exist by now.
        /// </summary>
        void Start()
        {
            //Dynamically find all the world data classes on the background manager parent
            worldData = GetComponentsInChildren<WorldBackgroundData>();

            //Set the previous objects to detect a change, initially the same!
            prevThemeIndex = (int)FlipperManager.Instance.CurrentLevelTheme;

            //Current should be on launch! Set to same and create!
            currentThemeIndex = (int)FlipperManager.Instance.CurrentLevelTheme;

            fox =  FlipperManager.Instance.PlayerCharacter;
        }

        /// <summary>
        /// currentThemeIndex must stay within worldData, otherwise this throws every frame.
        /// </summary>
        void Update()
        {
            //Update the background items such as rotations and scaling etc.
            worldData[currentThemeIndex].UpdateBackground();
        }

        /// <summary>
        /// Main function that transitions between sets of skybox / clouds / paralax etc.
        /// </summary>
        /// <param name="index">The background Index to change to</param>
        /// <returns></returns>
        public IEnumerator FadeToTheme(int index)
        {
            //Setup the duration and colours to change to/from
            float duration = 0.25f;
            // Target colours are read before any transition starts, while the start colours are
            // read from the live material, so a fade interrupted midway resumes from the colour
            // currently shown.
            Color topColour = worldData[index].skyTopColor;
            Color bottomColour = worldData[index].skyBottomColor;
            Color topIntialColor = skyMaterial.GetColor("_Color1");
            Color bottomIntialColor = skyMaterial.GetColor("_Color2");

            //Fade the top colour of the sky to whats required
            TransitionManager.StartTransition(col => skyMaterial.SetColor("_Color1", (Color)col), new object[] { topIntialColor, topColour }, duration);
            
            //Fade any pre-existing paralax groups, towards alpha 0!
            if (paralaxGroup != null)
            {
                // The fade-out is keyed on the stored paralaxGroup, which ChangeToTheme has
                // already pointed at the new theme before this coroutine body runs.
                AlphaFade(paralaxGroup, 1, 0, 0.25f);

                // The second layer is only touched when a first layer exists.
                if(paralaxGroup2 != null)
                {
                    AlphaFade(paralaxGroup2, 1, 0, 0.25f);
                }
            }

            //Fade out any pre existing sun objects from the previous theme!
            if (worldData[prevThemeIndex].Sun != null)
            {
                // Each sun half is faded out on its own because a theme may define only one of
                // them.
                AlphaFade(worldData[prevThemeIndex].Sun, 1, 0, 0.25f);
            }

            if (worldData[prevThemeIndex].SunBottom != null)
            {
                AlphaFade(worldData[prevThemeIndex].SunBottom, 1, 0, 0.25f);
            }



            //Fade any paralax to colour True!
            if (worldData[index].ParalaxGroup != null)
            {
                // AlphaFade activates the group first, so the new theme's layers are visible
                // before their alpha rises from 0.
                AlphaFade(worldData[index].ParalaxGroup, 0, 1, 0.25f);

                if (worldData[index].ParalaxGroup2 != null)
                {
                    AlphaFade(worldData[index].ParalaxGroup2, 0, 1, 0.25f);
                }
            }

            //Fade sun to colour True
            if (worldData[index].Sun != null)
            {
                AlphaFade(worldData[index].Sun, 0, 1, 0.25f);
            }

            if (worldData[index].SunBottom != null)
            {
                AlphaFade(worldData[index].SunBottom, 0, 1, 0.25f);
            }

            //Fade the bottom colour of the sky to whats required
            TransitionManager.StartTransition(col => skyMaterial.SetColor("_Color2", (Color)col), new object[] { bottomIntialColor, bottomColour }, duration);

            // The glow follows the theme stored on FlipperManager, not the index passed in, so
            // both must agree for the glow to match the backdrop.
            if (FlipperManager.Instance.CurrentLevelTheme == FlipperLevelManager.LevelTheme.World_02)
            {
                World02_FoxGlow.SetActive(true);
                
                // The glow is re-targeted to the fox's hips on each World_02 change.
                World02_FoxGlow.GetComponent<SmoothSimpleFollow>().UpdateTarget(fox.TransformHips);
            }
            else
            {
                World02_FoxGlow.SetActive(false);
            }

            // Nothing is disabled when fading to the same theme, which would otherwise hide the
            // objects that were just faded in.
            if (prevThemeIndex != index)
            {
                //Before we change, disable the world and the paralax groups as these have funky shader issues!
                if (worldData[prevThemeIndex].ParalaxGroup != null)
                {
                    // The old theme's objects are switched off as soon as the transitions start,
                    // so their 0.25 second fade-out can be cut short.
                    worldData[prevThemeIndex].ParalaxGroup.SetActive(false);

                    if (worldData[prevThemeIndex].ParalaxGroup2 != null)
                    {
                        worldData[prevThemeIndex].ParalaxGroup2.SetActive(false);
                    }
                }

                //Disable any pre existing sun objects from the previous theme!
                if (worldData[prevThemeIndex].Sun != null)
                {
                    worldData[prevThemeIndex].Sun.SetActive(false);
                }

                if (worldData[prevThemeIndex].SunBottom != null)
                {
                    worldData[prevThemeIndex].SunBottom.SetActive(false);
                }

                // From here on this index is the theme that the next change will fade out.
                prevThemeIndex = index;
            }

            // All work is started by transitions before the first yield, so the coroutine finishes
            // after a single frame.
            yield return null;
        }

        //Fade properly handles multiple materials, feeding the alpha of each object separately over time 
        private void AlphaFade(GameObject fadeParent, float fadeFrom, float fadeTo, float duration = 0.25f)
        {
            // The parent must be active, or faded-in objects that were disabled earlier would stay
            // hidden.
            fadeParent.SetActive(true);

            //Get all materials on any sub renderers
            Material[] mats = HelperFunctions.GetMaterials(fadeParent);

            //Modify the alpha channels in a loop
            for (int i = 0; i < mats.Length; i++)
            {
                // Both ends keep the material's current RGB and differ only in alpha, for example
                // (r, g, b, 1) to (r, g, b, 0) when fading out.
                Color colFrom = mats[i].GetColor("_Color");
                Color colTo = mats[i].GetColor("_Color");

                colFrom.a = fadeFrom;
                colTo.a = fadeTo;

                // A per-iteration local is captured so each lambda drives its own material rather
                // than a shared loop variable.
                Material sceneMat = mats[i];

                TransitionManager.StartTransition(col => sceneMat.SetColor("_Color", (Color)col), new object[] { colFrom, colTo }, duration);
            }
        }

        /// <summary>
        /// Instantly Sets the colour of the background sphere, if required for quick change outs.
        /// </summary>
        /// <param name="topColour"></param>
        /// <param name="bottomColour"></param>
        public void SetSkyColours(Color topColour, Color bottomColour)
        {
            //Set the previous top colour to the shaders top asset.
            skyMaterial.SetColor("_Color1", topColour);

            //Set the previous bottom colour to the shaders bottom asset!
            skyMaterial.SetColor("_Color2", bottomColour);
        }

        /// <summary>
        /// THIS IS THE CHANGE OUT FUNCTION THAT FADES TWEENS TO ONE THEME TO ANOTHER
        /// </summary>
        /// <param name="index"></param>
        public void ChangeToTheme(int index)
        {
            //Stop any existing coroutines!
            StopAllCoroutines();

            //Start the transition change out
            StartCoroutine(FadeToTheme(index));

            //Get the required new paralax groupings that will be enabled after the transition!
            paralaxGroup = worldData[index].ParalaxGroup;
            // Both layers are replaced at once; a theme with no first layer also stops
            // ParalaxUpdate from moving its second layer.
            paralaxGroup2 = worldData[index].ParalaxGroup2;

            //Set the current index of the background used for live updates!
            currentThemeIndex = index;
        }

        /// <summary>
        /// Paralax Update function which locks slightly behind the fox in world space
        /// </summary>
        public void ParalaxUpdate()
        {
            // The layers move at a fraction of the camera's x, so nearer layers move faster:
            // camera x 10 puts layer one at 5 and layer two at 7.
            if (paralaxGroup != null)
            {
                Vector3 paralaxPos = paralaxGroup.transform.position;
                paralaxPos.x = 0.5f * Camera.main.transform.position.x;
                paralaxGroup.transform.position = paralaxPos;

                if(paralaxGroup2 != null)
                {
                    paralaxPos = paralaxGroup2.transform.position;
                    paralaxPos.x = 0.7f * Camera.main.transform.position.x;
                    paralaxGroup2.transform.position = paralaxPos;
                }
            }
        }

        /// <summary>
        /// Starts a shrink to the current level to exit the scene into a main menu
        /// </summary>
        public void ShrinkLevel()
        {
            // The level scales to 0 over 0.6 seconds, and in World_02 both sun halves fade to
            // transparent white over 0.25 seconds.
            FlipperManager manager = FlipperManager.Instance;

            FlipperEffectManager.ScaleTo(this, manager.CurrentLevel.gameObject, 0f, 0.6f, FlipperEffectManager.TransformData.TransitionType.Exponential, null);

            if(manager.CurrentLevelTheme == FlipperLevelManager.LevelTheme.World_02)
            {
                if (Instance.worldData[(int)manager.CurrentLevelTheme].Sun != null)
                {
                    // The true argument also collects renderers on inactive children.
                    Renderer[] sunRenderers = Instance.worldData[(int)manager.CurrentLevelTheme].Sun.GetComponentsInChildren<Renderer>(true);

                    for(int j = 0; j < sunRenderers.Length; ++j)
                        FlipperEffectManager.FadeColourTo(this, sunRenderers[j], new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f, 0f, null);
                }

                if (Instance.worldData[(int)manager.CurrentLevelTheme].SunBottom != null)
                {
                    Renderer[] sunRenderers = Instance.worldData[(int)manager.CurrentLevelTheme].SunBottom.GetComponentsInChildren<Renderer>(true);

                    for(int j = 0; j < sunRenderers.Length ; ++j)
                        FlipperEffectManager.FadeColourTo(this, sunRenderers[j], new Color(1.0f, 1.0f, 1.0f, 0.0f), 0.25f, 0f, null);
                }
            }
        }

        #endregion
    }
}
