/*
 * Serializable settings for one tutorial hand prompt, plus a start tile hidden from the inspector.
 */
using UnityEngine;

namespace Briteto
{
    [System.Serializable]
    public class TutorialData
    {
        public Vector3 worldStartPos;
        public Vector3 worldEndPos;
        public float delayBeforeStart;
        public TutorialHand.TutorialHandState tutorialType;

        [HideInInspector]
        public BaseTile startTile;
    }
}
