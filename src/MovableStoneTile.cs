using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Briteto
{
    /// <summary>
    /// A movable tile with limited uses; standing on it and holding stomps it, and each stomp uses
    /// one.
    /// </summary>
    public class MovableStoneTile : MovementTile
    {
        public int UsesLeft;

        protected StoneTileArt stoneTileArt;
        protected ProgressCircle breakLoadingIcon;

        protected FlipperLevelManager currentLevel;

        protected bool holding = false;
        protected Vector3 startDownPosition;
        protected float timer = 0f;

        /// <summary>
        /// Set for the whole stomp so the tile cannot be flipped or stomped again mid-animation.
        /// </summary>
        protected bool stompingOnTile;

        public override void TileLoaded()
        {
            stoneTileArt = TileArt as StoneTileArt;
            if (stoneTileArt == null)
            {
                Debug.LogWarning("Stone Tile Art cannot be found on the art item at position " + TilePosition.ToString());
            }
            else
            {
                stoneTileArt.InitialiseStoneArt(UsesLeft);
            }

            // NOTE - we simply create the loading icon once per level - so we know we don't have to worry
            // about bombs/blowup spilling over when switching levels
            currentLevel = FlipperManager.Instance.CurrentLevel;
            // Shares the progress icon with bomb tiles; whichever type loads first builds it.
            if (currentLevel.BombLoadingIcon == null)
            {
                currentLevel.BombLoadingIcon = Instantiate(Resources.Load<GameObject>("Screens/BombProgressUI")).GetComponent<ProgressCircle>();
            }
            breakLoadingIcon = currentLevel.BombLoadingIcon;

            StartCoroutine(UpdateTimer());
        }

        protected override bool CanMove(Vector2 moveDirection)
        {
            Vector2 newArrayLocation = TilePosition + moveDirection;

            // Stop the player moving if it's inr the middle of stomping
            if (stompingOnTile)
            {
                return false;
            }

            if (!IsArrayLocationEmpty(newArrayLocation))
            {
                return false;
            }

            // A tile with no uses left cannot move; it is being broken up.
            if (UsesLeft <= 0)
            {
                return false;
            }

            return true;
        }

        protected override void TileReaction()
        {
            base.TileReaction();

            // Change the orientation of the arrows etc.
            stoneTileArt.UpdateOrientation(hasMovedVertically);
        }

        public void CrackStoneTile()
        {
            CrackStoneTile(Vector2.zero);
        }

        public void CrackStoneTile(Vector2 moveDirection, bool destroyInstantly = false)
        {
            // An instant destroy goes straight to zero; otherwise one use is removed, so 3 becomes
            // 2.
            UsesLeft = destroyInstantly ? 0 : UsesLeft - 1;
            // A tile loaded without its art (only a warning) cracks and breaks all the same.
            if (UsesLeft > 0)
            {
                if (stoneTileArt != null)
                {
                    stoneTileArt.UpdateStoneCracks(UsesLeft, true);
                }
            }
            else
            {
                if (stoneTileArt != null)
                {
                    if (destroyInstantly)
                    {
                        stoneTileArt.DestroyTileInstantly(moveDirection, 1f, 0f);
                    }
                    else
                    {
                        stoneTileArt.DestroyTile(moveDirection);
                    }
                }

                // Clean-up waits 1.5 s so the break animation can play.
                Invoke("CleanUpTile", StoneTileArt.DESTROY_TILE_DURATION);
            }
        }

        protected virtual void OnMouseDown()
        {
            // We want to make sure the player is directly above the tile as this is the reasonable way to jump on it
            if (!currentLevel.IsPlayerAtArrayPosition(TilePosition + Vector2.up) || FlipperManager.Instance.PlayerCharacter.State != Character.CharacterState.IDLE)
            {
                return;
            }

            holding = true;

            // Find the start location
            startDownPosition = HelperFunctions.GetMouseWorldPositionAtZ(Camera.main, 0f);
        }

        protected virtual void OnMouseUp()
        {
            ResetStompParameters(true);
        }

        /// <summary>
        /// Resets a bunch of stomp parameters.
        /// StopHolding should always be true - unless it's the end of the stomp
        /// </summary>
        /// <param name="stopHolding"></param>
        protected void ResetStompParameters(bool stopHolding)
        {
            StartCoroutine(ResetStompParametersCoroutine(stopHolding));
        }

        protected virtual IEnumerator ResetStompParametersCoroutine(bool stopHolding)
        {
            // Wait until end of frame
            yield return new WaitForEndOfFrame();

            // Passing false keeps holding set so a still-held button can start another stomp after
            // this one.
            holding = !stopHolding;
            timer = 0f;

            breakLoadingIcon.SetProgress(0f);

            if (stopHolding)
            {
                startDownPosition = Vector3.zero;
            }
        }

        protected IEnumerator UpdateTimer()
        {
            // The icon appears after 0.25 s and fills over 0.8 s, so a stomp fires at 1.05 s of
            // holding.
            float stompActivateTime = FLIP_DURATION + StoneTile.STONE_ACTIVATION_TIME;
            while (true)
            {
                // No timing while out of uses or mid-stomp; the timer halts until the stomp ends.
                if (holding && UsesLeft > 0 && !stompingOnTile)
                {
                    Vector3 currentDragLocation = HelperFunctions.GetMouseWorldPositionAtZ(Camera.main, 0f);
                    if (Vector3.Distance(startDownPosition, currentDragLocation) > 1.25f)
                    {
                        ResetStompParameters(true);
                    }

                    timer += Time.deltaTime;
                    if (timer >= FLIP_DURATION)
                    {
                        // For example at timer 0.65 the progress is (0.65 - 0.25) / 0.8 = 0.5.
                        float percentComplete = Mathf.Lerp(0f, 1f, (timer - FLIP_DURATION) / StoneTile.STONE_ACTIVATION_TIME);
                        breakLoadingIcon.SetProgress(percentComplete);

                        // Find x and y of mouse relative to the character, then set loading icon close to that
                        Vector2 viewportPoint = Camera.main.WorldToViewportPoint(Vector3.Lerp(startDownPosition, currentDragLocation, 0.05f));
                        breakLoadingIcon.SetPosition(viewportPoint);
                    }

                    if (timer >= stompActivateTime)
                    {
                        // Handle tile being activated
                        if (onTileActivation != null)
                        {
                            onTileActivation();
                        }

                        // Start stomp coroutine
                        StartCoroutine(StompOnTile());

                        // Reset the stomp parameters whilst NOT stopping the holding mechanism
                        ResetStompParameters(false);
                    }
                }
                yield return null;
            }
        }

        protected IEnumerator StompOnTile(float duration = 0.5f)
        {
            // Start stomp anim and block tile animation/collision until the stomp is finished
            stompingOnTile = true;
            FlipperManager.Instance.PlayerCharacter.StompAnimation();
            yield return new WaitForSeconds(duration);
            // Cracking waits for the stomp animation before the tile changes.
            CrackStoneTile();
            stompingOnTile = false;
        }
    }
}
