/*
 * Level exit tile. It registers itself as the level's end location on Awake and may place a party
 * box beside itself on Start. On a player touch it runs a coroutine that completes the level,
 * waits for the character to signal it is entering the cannon and plays the cannon. It then
 * finishes the level after 2.5 s and starts the post-finish animations after another 2.5 s. Before
 * destruction it moves a child character back to its own parent.
 */
using System.Collections;
using UnityEngine;

namespace Briteto
{
    public class EndLevelTile : InteractTile
    {
        public const string PARTY_BOX_RESOURCES_LOCATION = "Props/PartyItem";

        public EndTileArt endTileArt;
        private GameObject presentBox;

        private FlipperManager flipperManager;

        private Coroutine endLevelInteractionCoroutine;

        private static Vector3 PARTY_BOX_LOCAL_POS = new Vector3(0f, -1.0f, 0.5f);



        protected override void Awake()
        {
            base.Awake();

            flipperManager = FlipperManager.Instance;
            if (null != flipperManager && null != flipperManager.CurrentLevel)
            {
                flipperManager.CurrentLevel.EndLocation = this;
            }
        }

        protected override void Start()
        {
            base.Start();

            // The box is added only when the level has a party prop and the save data does not yet
            // mark this theme and level number complete. Otherwise presentBox stays null, and that
            // null is what the later calls receive.
            if (null != flipperManager && flipperManager.CurrentLevel.HasPartyProp
                && !SaveGameManager.Active.IsLevelComplete(flipperManager.CurrentLevelTheme, flipperManager.LevelNumber))
            {
                presentBox = Instantiate(Resources.Load<GameObject>(PARTY_BOX_RESOURCES_LOCATION));
                if (!presentBox)
                {
                    Debug.LogWarning("Could not load present box at " + PARTY_BOX_RESOURCES_LOCATION);
                    return;
                }

                // Parenting with worldPositionStays false keeps the prefab's local transform, so
                // the fixed local position puts the box one unit below the tile and 0.5 along z.
                presentBox.transform.SetParent(transform, false);
                presentBox.transform.localPosition = PARTY_BOX_LOCAL_POS;
            }
        }

        public override void TileLoaded()
        {
            endTileArt = TileArt as EndTileArt;
            if(endTileArt == null)
            {
                Debug.LogWarning("End Level Tile Art cannot be found on the art item at position " +
                    TilePosition.ToString());
            }
        }

        protected override void PlayerInteraction(Character character)
        {
            // Play the cannon animation if we haven't yet
            if(endLevelInteractionCoroutine == null)
            {
                // Holding the coroutine handle makes repeated trigger entries ignored while the
                // sequence runs; the handle is cleared at the end.
                endLevelInteractionCoroutine = StartCoroutine(EndLevelInteraction());
            }
        }

        protected IEnumerator EndLevelInteraction()
        {
            Character playerCharacter = flipperManager.PlayerCharacter;

            flipperManager.LevelCompleted();
            playerCharacter.LevelComplete(presentBox);

            // Polled each frame; the character sets IsEnteringCannon, and it is cleared right
            // after the cannon plays.
            while (!playerCharacter.IsEnteringCannon)
            {
                yield return null;
            }

            // When the character says it's ready, go into the cannon
            endTileArt.PlayCannon(playerCharacter.CannonAnimationIndex);
            playerCharacter.IsEnteringCannon = false;

            yield return new WaitForSeconds(2.5f);

            flipperManager.FinishLevel(presentBox);

            yield return new WaitForSeconds(2.5f);

            flipperManager.PostFinishLevelAnimations(presentBox);

            endLevelInteractionCoroutine = null;
        }

        protected override void PreDestroyReaction()
        {
            base.PreDestroyReaction();

            // Includes inactive children. Only the first Character found is moved back to its
            // CharacterParent, which takes it out of this tile's hierarchy.
            Character[] characters = gameObject.GetComponentsInChildren <Character>(true);
            if (characters != null && characters.Length > 0 && characters[0] != null)
            {
                characters[0].transform.parent = characters[0].CharacterParent;
            }
        }
    }
}
