/*
 * Makes a breakable tile with a count of uses. The player standing idle on top can press and hold
 * it to stomp, and each stomp or outside crack removes one use, destroying the tile at zero.
 * TileLoaded sets up the art, takes the progress icon shared on the level, and starts UpdateTimer
 * for the tile's lifetime. OnMouseDown arms the hold, and UpdateTimer counts the hold time, shows
 * progress, and triggers StompOnTile. Resets are deferred to the end of the frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto
{
    public class StoneTile : BaseTile
    {
        /// <summary>
        /// Remaining cracks; the hold does nothing once this reaches zero.
        /// </summary>
        public int UsesLeft;

        /// <summary>
        /// The hold time before the progress icon starts filling. The activation time is how long
        /// it then takes to fill.
        /// </summary>
        public const float STONE_BUFFER_WAIT_TIME = 0.25f;
        public const float STONE_ACTIVATION_TIME = 0.8f;

        protected StoneTileArt stoneTileArt;
        protected ProgressCircle breakLoadingIcon;
        protected FlipperLevelManager currentLevel;
        protected bool holding;
        protected Vector3 startDownPosition;
        protected float timer;
        /// <summary>
        /// True while a stomp animation plays, which pauses the timer so a second stomp cannot
        /// begin.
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

            currentLevel = FlipperManager.Instance.CurrentLevel;

            // The icon is created once per level and stored there, so other tiles reuse the same
            // instance.
            if (currentLevel.BombLoadingIcon == null)
            {
                GameObject icon = Resources.Load<GameObject>("Screens/BombProgressUI");
                currentLevel.BombLoadingIcon = Instantiate<GameObject>(icon).GetComponent<ProgressCircle>();
            }

            breakLoadingIcon = currentLevel.BombLoadingIcon;

            StartCoroutine(UpdateTimer());
        }

        protected virtual void OnMouseDown()
        {
            // The hold arms only when the player stands directly above this tile and is idle.
            if (!currentLevel.IsPlayerAtArrayPosition(TilePosition + Vector2.up) || FlipperManager.Instance.PlayerCharacter.State != Character.CharacterState.IDLE)
            {
                return;
            }

            holding = true;
            startDownPosition = HelperFunctions.GetMouseWorldPositionAtZ(Camera.main, 0f);
        }

        protected virtual void OnMouseUp()
        {
            ResetStompParameters(true);
        }

        protected void ResetStompParameters(bool stopHolding)
        {
            StartCoroutine(ResetStompParametersCoroutine(stopHolding));
        }

        /// <summary>
        /// With stopHolding false, as after a stomp, holding stays true and startDownPosition is
        /// kept, so a pointer still held can stomp again, with the timer restarting from zero.
        /// </summary>
        protected virtual IEnumerator ResetStompParametersCoroutine(bool stopHolding)
        {
            //this must be here to stop the fox from moving...
            yield return new WaitForEndOfFrame();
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
            float stompActivateTime = STONE_BUFFER_WAIT_TIME + STONE_ACTIVATION_TIME;

            while (true)
            {
                if (holding && UsesLeft > 0 && !stompingOnTile)
                {
                    Vector3 currentDragLocation = HelperFunctions.GetMouseWorldPositionAtZ(Camera.main, 0f);
                    
                    // Moving the pointer more than 1.25 world units from the press point cancels
                    // the hold.
                    if (Vector3.Distance(startDownPosition, currentDragLocation) > 1.25f)
                    {
                        ResetStompParameters(true);
                    }

                    timer += Time.deltaTime;

                    if (timer >= STONE_BUFFER_WAIT_TIME)
                    {
                        // For example, a timer of 0.65 gives (0.65 - 0.25) / 0.8 = 0.5. Lerp
                        // clamps anything past the end to 1.
                        float percentComplete = Mathf.Lerp(0, 1, (timer - STONE_BUFFER_WAIT_TIME) / STONE_ACTIVATION_TIME);
                        breakLoadingIcon.SetProgress(percentComplete);
                        // Places the icon near the press point, shifted 5% of the way toward the
                        // current pointer.
                        Vector2 viewportPoint = Camera.main.WorldToViewportPoint(Vector3.Lerp(startDownPosition, currentDragLocation, 0.05f));
                        breakLoadingIcon.SetPosition(viewportPoint);
                    }

                    // Fires after 1.05 seconds of holding. StompOnTile sets stompingOnTile before
                    // its first wait, so later frames skip this block while the stomp runs.
                    if (timer >= stompActivateTime)
                    {
                        if(onTileActivation != null)
                        {
                            onTileActivation();
                        }

                        StartCoroutine(StompOnTile());
                        ResetStompParameters(false);
                    }
                }

                yield return null;
            }
        }

        protected IEnumerator StompOnTile(float duration = 0.5f)
        {
            stompingOnTile = true;
            FlipperManager.Instance.PlayerCharacter.StompAnimation();
            // Waits for the stomp animation, 0.5 seconds by default, before the crack lands.
            yield return new WaitForSeconds(duration);
            CrackStoneTile();
            stompingOnTile = false;
        }

        public void CrackStoneTile()
        {
            CrackStoneTile(Vector2.zero);
        }

        /// <summary>
        /// destroyInstantly sets the uses to zero whatever their count. Example: with 2 uses left,
        /// one crack leaves 1 and updates the art; the next crack reaches 0, plays the destroy art,
        /// and calls CleanUpTile by name after DESTROY_TILE_DURATION.
        /// </summary>
        public void CrackStoneTile(Vector2 moveDirection, bool destroyInstantly = false)
        {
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

                Invoke("CleanUpTile", StoneTileArt.DESTROY_TILE_DURATION);
            }
        }
    }
}
