using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// The backdrop of one world: sky gradient colours, its sun halves and its two parallax
    /// layers. FlipperBackgroundManager finds one of these per world among its children, in
    /// LevelTheme order, fades between them and calls UpdateBackground each frame on the current
    /// one. Any of the objects may be left empty for a world that has none.
    /// </summary>
    public class WorldBackgroundData : MonoBehaviour
    {
        #region Variables/Properties
        public Color skyTopColor = Color.white;             //Sky shader _Color1
        public Color skyBottomColor = Color.white;          //Sky shader _Color2

        public GameObject Sun;                              //Upper half of the sun
        public GameObject SunBottom;                        //Lower half (reflection) of the sun

        public GameObject ParalaxGroup;                     //Far parallax layer, moves at half the camera's speed
        public GameObject ParalaxGroup2;                    //Nearer parallax layer, moves slightly faster

        /// <summary>
        /// Degrees per second the sun halves turn about their own z axis; 0 keeps them still.
        /// </summary>
        public float SunRotationSpeed = 0f;
        #endregion

        #region Update
        /// <summary>
        /// Live per-frame changes of this world's backdrop while it is the one shown.
        /// </summary>
        public void UpdateBackground()
        {
            if (0f == SunRotationSpeed)
            {
                return;
            }

            float angle = SunRotationSpeed * Time.deltaTime;

            if (null != Sun)
            {
                Sun.transform.Rotate(0f, 0f, angle);
            }

            if (null != SunBottom)
            {
                SunBottom.transform.Rotate(0f, 0f, angle);
            }
        }
        #endregion
    }
}
