/*
 * Runs a fixed sequence of guided steps over the current level, one TutorialData entry at a time,
 * and uses a spawned TutorialHand to demonstrate each gesture. Start resolves each entry's start
 * tile, hides the outlines, loads the hand from Resources and launches the first step. Each step
 * waits for its own delay, then passes its data and OnTutorialEnd to the matching hand method. The
 * hand calls OnTutorialEnd once the player performs the gesture. That callback advances
 * tutorialStep and either starts the next step or fires the completion callback and destroys this
 * object, which also destroys the hand through OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto
{
    [System.Serializable]
    public class Tutorial : MonoBehaviour
    {

        /// <summary>
        /// Optional marker placed at the tap point during tap steps; every null check on it lets a
        /// scene leave it unassigned.
        /// </summary>
        public GameObject outlineFox;
        [HideInInspector]
        public Renderer rendererOutlineFox;
        /// <summary>
        /// Optional tile marker placed during tap and swipe steps, and hidden again between steps
        /// by SetOutlinesEnabled.
        /// </summary>
        public GameObject outlineTile;
        [HideInInspector]
        public Renderer rendererOutlineTile;

        /// <summary>
        /// Steps are run in array order, and tutorialStep indexes into this array.
        /// StartNextTutorial reads index 0 at once, so the array needs at least one entry.
        /// </summary>
        public TutorialData[] tutorialData;
        /// <summary>
        /// Values line up with TutorialNames by index: None maps to the empty string and TutorialNN
        /// to "TutorialNN". Count (18) equals that array's length, so a new value needs a name at
        /// the same position.
        /// </summary>
        public enum eTutorial
        {
            None,
            Tutorial01,
            Tutorial02,
            Tutorial03,
            Tutorial04,
            Tutorial05,
            Tutorial06, 
            Tutorial07,
            Tutorial08,
            Tutorial09,
            Tutorial10,
            Tutorial11,
            Tutorial12,
            Tutorial13,
            Tutorial14,
            Tutorial15, 
            Tutorial16,
            Tutorial17,
            Count
        }
        //NOTE: Please add a Tutorial Name to this list for every tutorial you make
        public static string[] TutorialNames = new string[]
        {
            string.Empty,
            "Tutorial01",
            "Tutorial02",
            "Tutorial03",
            "Tutorial04",
            "Tutorial05",
            "Tutorial06",
            "Tutorial07",
            "Tutorial08",
            "Tutorial09",
            "Tutorial10",
            "Tutorial11",
            "Tutorial12",
            "Tutorial13",
            "Tutorial14",
            "Tutorial15",
            "Tutorial16",
            "Tutorial17"
        };

        /// <summary>
        /// Resources path of the hand prefab that Start instantiates; the prefab must carry a
        /// TutorialHand component.
        /// </summary>
        public static string RESOURCES_PATH_TO_HAND = "Tutorials/TutorialHand";
        private TutorialHand tutorialHand;

        /// <summary>
        /// Index of the running step. OnTutorialEnd only ever increments it.
        /// </summary>
        private int tutorialStep = 0;

        private System.Action onTutorialComplete;
        /// <summary>
        /// Write-only. Assigning replaces any earlier handler, and it is invoked once, after the
        /// last step ends.
        /// </summary>
        public System.Action OnTutorialComplete
        {
            set { onTutorialComplete = value; }
        }

        private FlipperLevelManager currentLevel;
        private FlipperManager flipperManager;

        /// <summary>
        /// Caches the manager and level before ConvertTutorialData, because every step converts
        /// positions through currentLevel.
        /// </summary>
        private void Start()
        {
            flipperManager = FlipperManager.Instance;
            currentLevel = flipperManager.CurrentLevel;

            SetOutlinesEnabled(false);

            ConvertTutorialData();

            GameObject handGameObj = Instantiate(Resources.Load(RESOURCES_PATH_TO_HAND)) as GameObject;
            tutorialHand = handGameObj.GetComponent<TutorialHand>();

            // Only the first step is started here; each later one is started from OnTutorialEnd.
            StartCoroutine(StartNextTutorial());
        }

        /// <summary>
        /// The hand is a separate scene object, so it would outlive this component without this
        /// cleanup.
        /// </summary>
        private void OnDestroy()
        {
            if (tutorialHand)
                Destroy(tutorialHand.gameObject);
        }

        /// <summary>
        /// Every case passes OnTutorialEnd as the hand's end callback, which chains the steps. Idle
        /// or any other value falls to default, starts nothing and never calls back, so the
        /// sequence stops at that step.
        /// </summary>
        IEnumerator StartNextTutorial()
        {

            TutorialData curTutorialStepData = tutorialData[tutorialStep];

            // With delayBeforeStart of 2, the hand appears two seconds after the previous step
            // ended.
            yield return new WaitForSeconds(curTutorialStepData.delayBeforeStart);

            TDebug.Log("Starting tutorial: " + curTutorialStepData.tutorialType);
            switch (curTutorialStepData.tutorialType)
            {
                case TutorialHand.TutorialHandState.Tap:

                    StartTapTutorial(curTutorialStepData);

                    break;
                case TutorialHand.TutorialHandState.Swipe:

                    StartSwipeTutorial(curTutorialStepData);

                    break;
                case TutorialHand.TutorialHandState.Pan:

                    StartPanTutorial(curTutorialStepData);
                    
                    break;
                case TutorialHand.TutorialHandState.ZoomIn:
                case TutorialHand.TutorialHandState.ZoomOut:

                    StartZoomTutorial(curTutorialStepData);

                    break;
                case TutorialHand.TutorialHandState.Hold:

                    StartHoldTutorial(curTutorialStepData);

                    break;
                default:
                    break;
            }

            yield break;
        }

        /// <summary>
        /// Converting to array coordinates and back places the hand where the level maps that cell,
        /// not at the raw worldStartPos.
        /// </summary>
        protected virtual void StartTapTutorial(TutorialData curTutorialStepData)
        {
            //Define our tap spawn location in world space and array space
            Vector2 tutorialHandSpawnInLevel = currentLevel.WorldPosToLevelArrayPos(curTutorialStepData.worldStartPos);
            Vector3 tutorialHandSpawnInWorld = currentLevel.LevelArrayToWorldPosition(tutorialHandSpawnInLevel);

            //Move the tutorial hand down a bit to make sure its clicking above the Level Tile, rather than on it
            tutorialHandSpawnInWorld.y--;

            //Activate our tile outline and fox outline, disabled by default in the editor/prefab
            if (outlineFox)
            {
                outlineFox.transform.position = tutorialHandSpawnInWorld;
                outlineFox.SetActive(true);
            }

            if (outlineTile)
            {
                // Shifts the array position one cell down for the tile outline. The hand position
                // was already computed, so it is unaffected.
                tutorialHandSpawnInLevel.y--;
                Vector3 temp = currentLevel.LevelArrayToWorldPosition(tutorialHandSpawnInLevel);
                temp.y--;
                // The tile outline also drops one world unit and moves 2 along z relative to that
                // cell's world position.
                temp.z += 2.0f;
                outlineTile.transform.position = temp;
                outlineTile.SetActive(true);
            }

            tutorialHand.StartTapTutorial(tutorialHandSpawnInWorld, OnTutorialEnd);
        }

        /// <summary>
        /// The outline marks the destination cell, while the hand starts from startTile, which
        /// ConvertTutorialData filled in from worldStartPos.
        /// </summary>
        protected virtual void StartSwipeTutorial(TutorialData curTutorialStepData)
        {
            //Enable our tile outline, disabled by default in the editor/prefab
            if (outlineTile)
            {
                Vector2 tutorialHandSpawnInLevelArray = currentLevel.WorldPosToLevelArrayPos(curTutorialStepData.worldEndPos);
                Vector3 tempPos = currentLevel.LevelArrayToWorldPosition(tutorialHandSpawnInLevelArray);
                tempPos.y--;
                outlineTile.transform.position = tempPos;
                outlineTile.SetActive(true);
            }

            tutorialHand.StartSwipeTutorial(curTutorialStepData.startTile, curTutorialStepData.worldEndPos, OnTutorialEnd);
        }

        protected virtual void StartPanTutorial(TutorialData curTutorialStepData)
        {           
            tutorialHand.StartPanTutorial(curTutorialStepData.worldStartPos, curTutorialStepData.worldEndPos, OnTutorialEnd);
        }

        protected virtual void StartZoomTutorial(TutorialData curTutorialStepData){
            tutorialHand.StartZoomTutorial(curTutorialStepData.worldStartPos, curTutorialStepData.tutorialType, OnTutorialEnd);
        }

        protected virtual void StartHoldTutorial(TutorialData curTutorialStepData)
        {
            tutorialHand.StartHoldTutorial(curTutorialStepData.startTile, OnTutorialEnd);
        }

        /// <summary>
        /// Alternates the renderer between white at 0.2 alpha and opaque white, awaiting each fade
        /// in turn. The loop checks for destruction or an inactive hierarchy only after both fades
        /// of a cycle.
        /// </summary>
        IEnumerator PulseColor(Renderer rendererToPulse)
        {
            //while the rendererToPulse is not destroyed and is active, pulse it
            while (rendererToPulse != null && rendererToPulse.gameObject.activeInHierarchy)
            {
                yield return FlipperEffectManager.FadeColourTo(this, rendererToPulse, new Color(1, 1, 1, .2f), 1.0f, 0.0f);
                yield return FlipperEffectManager.FadeColourTo(this, rendererToPulse, new Color(1, 1, 1, 1), 1.0f, 0.0f);
            }

            yield break;
        }

        /// <summary>
        /// Runs before any step starts, so the swipe and hold steps find startTile already resolved
        /// from worldStartPos.
        /// </summary>
        private void ConvertTutorialData()
        {
            FlipperLevelManager level = FlipperManager.Instance.CurrentLevel;

            TutorialData tutorialData;
            for (var i = 0; i < this.tutorialData.Length; i++)
            {
                tutorialData = this.tutorialData[i];
                tutorialData.startTile = level.WorldPositionToLevelTile(tutorialData.worldStartPos);
            }
        }

        //Move onto the next TutorialData
        private void OnTutorialEnd()
        {
            // Outlines are hidden before the next step starts, so each step shows only the
            // outlines it enables itself.
            tutorialStep++;
            SetOutlinesEnabled(false);
            if (tutorialStep < tutorialData.Length)
            {
                StartCoroutine(StartNextTutorial());
            }
            else
            {
                //Call the manager's OnTutorialComplete after the tutorials are done
                if (onTutorialComplete != null)
                    onTutorialComplete();

                // Runs after the completion callback, so the handler still sees this object alive;
                // OnDestroy then removes the hand.
                Destroy(gameObject);
            }
        }

        //Used to toggle the outlines on and off
        private void SetOutlinesEnabled(bool enabled)
        {
            if (outlineFox)
                outlineFox.SetActive(enabled);
            if (outlineTile)
                outlineTile.SetActive(enabled);
        }

    }
}
