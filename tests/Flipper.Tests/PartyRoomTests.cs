using System;
using System.IO;
using Briteto;
using Flipper.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Theme = Briteto.FlipperLevelManager.LevelTheme;

namespace Flipper.Tests
{
    /// <summary>World_01's party room: level 5 carries a present that unlocks item 0; the room shows the won items,
    /// each reacting to a touch; all twelve give the full party; Next and Quit leave as the code says.</summary>
    public class PartyRoomTests : GameTest
    {
        readonly Device device = new Device(TextWriter.Null);

        /// <summary>A player who has reached World_01 relaunches into its level select.</summary>
        static void LevelSelect()
        {
            PlayerPrefs.SetInt("currentTheme", (int)Theme.World_01);
            PlayerPrefs.Save();
            StartScene.Build();
            Ready();
        }

        /// <summary>Waits until the level select (after World_01's intro on a first visit) takes taps.</summary>
        static void Ready()
        {
            Button party = UI.Instance.ScreenLevelSelect.ButtonPartyRoom;
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.LEVELSELECT && party.interactable && party.gameObject.activeInHierarchy, 60f));
        }

        /// <summary>Saves levels as a played game leaves them (finished; with a present, its item won) and
        /// refreshes the level select.</summary>
        static void Played(bool present, params int[] levels)
        {
            foreach (int level in levels)
                SaveGameManager.Active.SaveLevelData(Theme.World_01, level, new LevelSaveData(level, true, true, true, 1, 1, 1), present);
            UI.Instance.ScreenLevelSelect.UpdateLevelSelect(Theme.World_01);
        }

        static PartyRoom EnterRoom(string button)
        {
            Assert.True(ClickWhenReached(button));
            Assert.True(RunUntil(() => Game.PartyRoom != null && Game.State == FlipperManager.GameState.PARTYROOM));
            Engine.Run(4f);
            return Game.PartyRoom;
        }

        [Fact]
        public void FinishingLevelFiveWinsItemZeroWhichTheRoomShowsAndATouchPlays()
        {
            LevelSelect();
            Played(false, 1, 2, 3, 4);
            Assert.True(ClickWhenReached("levelSelectButton_4"));
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.GAME && Game.PlayerCharacter.State == Character.CharacterState.IDLE));
            Engine.Run(3.5f);
            Assert.Equal("World_01/World_01_Level_005", Game.CurrentLevelName);
            device.Execute("drag tile 5 2 right");
            Engine.Run(0.5f);
            int coins = SaveGameManager.Active.CurrentCoinAmount;
            // A pinch zooms out, as a player does to bring the end tile onto the screen.
            device.Execute("pinch 960 540 800 100");
            Engine.Run(1f);
            device.Execute("tap tile 8 1");
            Assert.True(RunUntil(() => SaveGameManager.Active.CurrentCoinAmount > coins));
            bool[] items = SaveGameManager.Active.GetPartyItemsUnlocked(Theme.World_01);
            Assert.Equal(new[] { 0 }, Array.FindAll(new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11 }, i => items[i]));

            // With the present won, the party room button (moved in over Next) leads to the party room, where item 0
            // flies out of its box.
            PartyRoom room = EnterRoom("BtnPartyRoom");
            Assert.True(room.partyProps[0].activeSelf);
            Assert.False(room.partyProps[1].activeSelf);
            Assert.False(room.IsFullParty);

            ParticleAnimationPartyItem item = room.partyProps[0].GetComponent<ParticleAnimationPartyItem>();
            Vector3 point = Camera.main.WorldToScreenPoint(room.partyProps[0].transform.position);
            device.Execute("tap " + (int)point.x + " " + (int)point.y);
            Assert.True(item.PropAnimator.GetBool("animationPlaying"));
            Engine.Run(3.5f);
            Assert.False(item.PropAnimator.GetBool("animationPlaying"));

            // Next: level 6 is unplayed in an unbought world, so a rewarded ad unlocks it first, then it loads.
            Assert.True(UIInput.Click("ButtonPartyRoomNext"));
            Assert.True(RunUntil(() => Game.State == FlipperManager.GameState.GAME));
            Assert.Equal("World_01/World_01_Level_006", Game.CurrentLevelName);
            Assert.NotNull(SaveGameManager.Active.GetLevelData(Theme.World_01, 6));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ElevenItemsKeepThePartyWaitingAndTheTwelfthStartsIt()
        {
            LevelSelect();
            Played(true, 5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 55);
            PartyRoom room = EnterRoom("ButtonPartyRoom");
            Assert.False(room.IsFullParty);
            Assert.False(room.DiscoBall.activeSelf);
            Assert.True(room.partyProps[10].activeSelf);
            Assert.False(room.partyProps[11].activeSelf);

            // Quit (the room entered from level select has no Next) goes back to level select.
            Assert.False(UI.Instance.ScreenPartyRoom.ButtonNext.gameObject.activeSelf);
            Assert.True(UIInput.Click("ButtonPartyRoomQuit"));
            Ready();
            Assert.True(Game.PartyRoom == null);
            // The level select's party button: a balloon per won item, the music notes only for a full party.
            PartyButton button = UI.Instance.ScreenLevelSelect.ButtonPartyRoom.GetComponent<PartyButton>();
            Assert.Equal(11, Array.FindAll(button.BalloonLocators, locator => locator.transform.childCount == 1).Length);
            Assert.False(button.MusicNotes.isPlaying);

            Played(true, 60);
            room = EnterRoom("ButtonPartyRoom");
            Assert.True(room.IsFullParty);
            Assert.True(room.DiscoBall.activeSelf);
            Assert.True(room.OtherPartyCharacters[0].CharacterAnimator.GetBool("dance"));
            Assert.True(Game.PlayerCharacter.animator.GetBool("dance"));
            Assert.True(UIInput.Click("ButtonPartyRoomQuit"));
            Ready();
            Assert.True(button.MusicNotes.isPlaying);
            Assert.Empty(Errors);
        }
    }
}
