/*
 * Energy pickup. After the shared collect step it plays its sound and adds EnergyGain to the
 * level's flip count one step at a time. It flashes the par counter on each step, then cleans the
 * tile up.
 */
using System.Collections;
using UnityEngine;

namespace Briteto
{
    public class MeatTile : CollectableTile
    {
        public int EnergyGain;

        protected override void PlayerInteraction(Character character)
        {
            base.PlayerInteraction(character);

            if (string.Empty != collectSoundName)
            {
                FlipperAudioManager.Instance.PlaySound(collectSoundName);
            }

            StartCoroutine(IncrementFlipTotal(EnergyGain));
        }

        // Kick off a coroutine to increment each flip individually
        protected IEnumerator IncrementFlipTotal(int energyGained, float incrementDuration = 0.3f)
        {
            var hud = UI.Instance.ScreenHUD;

            // Mathf.Sign gives -1 or 1, so an EnergyGain of -2 becomes two steps of -1 spaced 0.3
            // s apart, while 0 adds nothing before cleanup.
            var sign = (int)Mathf.Sign(energyGained);
            var absEnergyGained = energyGained * sign;

            for (int i = 0; i < absEnergyGained; ++i)
            {
                FlipperManager.Instance.CurrentLevel.CurrentFlips += sign;
                hud.FlashParCounter();
                yield return new WaitForSeconds(incrementDuration);
            }

            CleanUpTile();
        }
    }
}
