/*
 * Coin pickup. Each coin adds itself to the level's InitialCoins when it starts. On touch it runs
 * the shared collect step, bumps CollectedCoins and flashes the HUD counter. It plays a sting once
 * no coins remain, then shrinks, bursts and cleans itself up.
 */
using System.Collections;
using UnityEngine;

namespace Briteto
{
    public class CoinTile : CollectableTile
    {
        public const float LIFETIME = 0.6f;

        protected override void Start()
        {
            base.Start();

            FlipperLevelManager manager = FlipperManager.Instance.CurrentLevel;
            if (manager != null)
            {
                manager.InitialCoins++;
            }

            medalSoundIndex = 1;
        }

        /// <summary>
        /// Shared by every coin so that successive pickups step through sound variants; each coin's
        /// Start puts it back to 1.
        /// </summary>
        private static int medalSoundIndex = 1;

        protected override void PlayerInteraction(Character character)
        {
            base.PlayerInteraction(character);

            FlipperLevelManager manager = FlipperManager.Instance.CurrentLevel;
            manager.CollectedCoins++;

            UI.Instance.ScreenHUD.FlashCoinCounter();

            // Remaining coins: with 3 coins placed and the third one collected, 3 - 3 = 0 triggers
            // the sting.
            if (manager.InitialCoins - manager.CollectedCoins <= 0)
            {
                FlipperAudioManager.Instance.PlaySound("MU_sting_ui_positive", 2);
            }

            StartCoroutine(CollectedCoroutine());

            if(string.Empty != collectSoundName)
            {
                FlipperAudioManager.Instance.PlaySound(collectSoundName, medalSoundIndex);
            }
            medalSoundIndex = HelperFunctions.WrapInt(medalSoundIndex + 1, 1, 4);
        }

        protected IEnumerator CollectedCoroutine()
        {
            //play a burst animation
            yield return StartCoroutine(collectableTileArt.ShrinkAndBurstTile(LIFETIME, LIFETIME / 2.0f));

            //and clean up the tile
            CleanUpTile();
        }
    }
}
