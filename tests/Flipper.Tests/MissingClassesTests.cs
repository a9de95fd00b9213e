/*
 * Plays a level select button's badge shine through the transition manager and checks where it
 * starts, that it moves, and that it ends on its last keyframe. The TransitionManager prefab is
 * spawned before the button so the shine's transition can run. The private shineCoroutine field,
 * read by reflection, shows whether the transition is still held.
 */
using System.Reflection;
using Briteto;
using UnityEngine;
using Xunit;

namespace Flipper.Tests
{
    /// <summary>
    /// The game's classes that were missing from the first commit, through a job that uses them: a
    /// transition.
    /// </summary>
    public class MissingClassesTests : GameTest
    {
        static GameObject Spawn(string prefabPath)
        {
            return UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefabPath));
        }

        [Fact]
        public void BadgeShineEndsOnItsLastKeyframeAndCallsOnComplete()
        {
            Spawn("LibContent/Managers/TransitionManager");
            UILevelSelectButton button = Spawn("Screens/LevelSelectButton").GetComponentInChildren<UILevelSelectButton>();
            // The badge and its shine are read only after the button is set Unlocked and
            // refreshed.
            button.State = UILevelSelectButton.AvailableState.Unlocked;
            button.RefreshDisplay();
            UILevelSelectButtonBadge badge = button.LevelCompleteBadge;
            FieldInfo shineCoroutine = typeof(UILevelSelectButtonBadge).GetField("shineCoroutine", BindingFlags.Instance | BindingFlags.NonPublic);
            // The shine's anchored position travels from (-90, 50) to (340, -200).
            Vector2 start = new Vector2(-90f, 50f), end = new Vector2(340f, -200f);
            Assert.Equal(start, badge.Shine.rectTransform.anchoredPosition);

            badge.ShowShine(0.5f);
            // At 0.25 s into a 0.5 s shine, x lies strictly between -90 and 340 and the transition
            // is still held.
            Engine.Run(0.25f);
            Vector2 halfway = badge.Shine.rectTransform.anchoredPosition;
            Assert.True(halfway.x > start.x && halfway.x < end.x);
            Assert.NotNull(shineCoroutine.GetValue(badge));

            // At 0.6 s in total, past 0.5 s, the shine sits exactly on its end position.
            Engine.Run(0.35f);
            Assert.Equal(end, badge.Shine.rectTransform.anchoredPosition);
            // The shine's onComplete forgets the finished transition.
            Assert.Null(shineCoroutine.GetValue(badge));
            Assert.Empty(Errors);
        }
    }
}
