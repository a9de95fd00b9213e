using System;
using System.IO;
using Briteto;
using Flipper.Host;
using Servers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Flipper.Tests
{
    /// <summary>
    /// The news messages as FlipperManager.Start asks for them from the second launch on (from the messages
    /// stand-in), and the offline messages that join the same queue.
    /// </summary>
    public class MessagesTests : GameTest
    {
        /// <summary>A launch of the game, after the previous one (if any) has quit.</summary>
        static void Launch()
        {
            Engine.Quit();
            Engine.Reset();
            StartScene.Build();
            Assert.True(RunUntilAnswered(() => FlipperManager.Instance.State != FlipperManager.GameState.LOADING));
        }

        /// <summary>The popup on screen once the download is in and it has slid in; null when none comes.</summary>
        static BritetoMessagePopup Shown(MessagesServer server, int requests)
        {
            BritetoMessageManager messages = BritetoMessageManager.Instance;
            Assert.True(RunUntilAnswered(() => server.RequestCount == requests && messages.messagesReady && messages.www != null && messages.www.isDone));
            Engine.Run(0.5f);
            int index = messages.messageDisplayedIndex - 1;
            return index >= 0 && UI.Instance.ScreenMessages.Background.activeSelf ? messages.MessagePopups[index].GetComponent<BritetoMessagePopup>() : null;
        }

        MessagesServer Serve(string messages)
        {
            string file = Path.Combine(DataPath, "messages.json");
            File.WriteAllText(file, messages);
            MessagesServer server = new MessagesServer(file);
            server.Start();
            return server;
        }

        const string TwoMessages =
            "[{\"id\": 1, \"heading\": \"Welcome\", \"body\": \"World 2 is out\"}, {\"id\": 2, \"heading\": \"Party\", \"body\": \"New hats\"}]";

        [Fact]
        public void SecondLaunchShowsTheServedMessagesOneAtATimeAndTheThirdNoneAgain()
        {
            using MessagesServer server = Serve(TwoMessages);
            using Setting url = new Setting(BritetoMessageManager.MESSAGES_URL_ENVIRONMENT_VARIABLE, server.Url);
            StartScene.Build();
            Engine.Run(4f);
            Assert.Equal(0, server.RequestCount);

            Launch();
            BritetoMessagePopup first = Shown(server, 1);
            Assert.Equal("Welcome", first.Heading.text);
            Assert.Equal(1, PlayerPrefs.GetInt("lastMsgID"));
            Assert.True(UIInput.Click(first.ButtonOK));
            Engine.Run(0.5f);
            BritetoMessagePopup second = Shown(server, 1);
            Assert.Equal("Party", second.Heading.text);
            Assert.Equal(2, PlayerPrefs.GetInt("lastMsgID"));
            Assert.True(UIInput.Click(second.ButtonOK));
            Engine.Run(0.5f);
            Assert.False(UI.Instance.ScreenMessages.Background.activeSelf);
            // Asked for the next message after the run, with none queued, the screen stays closed.
            UI.Instance.ScreenMessages.ShowNextMessage();
            Engine.Run(0.5f);
            Assert.False(UI.Instance.ScreenMessages.Background.activeSelf);

            // The third launch asks for the messages after the last shown: none, and nothing is shown.
            Launch();
            Assert.Null(Shown(server, 2));
            Assert.Equal(FlipperManager.GameState.LEVELSELECT, FlipperManager.Instance.State);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AFailedDownloadShowsNothingAndTheLaunchGoesOn()
        {
            MessagesServer server = Serve(TwoMessages);
            using Setting url = new Setting(BritetoMessageManager.MESSAGES_URL_ENVIRONMENT_VARIABLE, server.Url);
            server.Stop();
            StartScene.Build();
            Engine.Run(4f);

            Launch();
            BritetoMessageManager messages = BritetoMessageManager.Instance;
            Assert.True(RunUntilAnswered(() => messages.www != null && messages.www.isDone));
            Engine.Run(2f);
            Assert.True(messages.www.queryFailed);
            Assert.Empty(messages.MessagePopups);
            Assert.False(UI.Instance.ScreenMessages.Background.activeSelf);
            Assert.Equal(FlipperManager.GameState.LEVELSELECT, FlipperManager.Instance.State);
            Assert.False(PlayerPrefs.HasKey("lastMsgID"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void TheRestoreMessageAfterANewsMessageKeepsLastMsgID()
        {
            using MessagesServer server = Serve("[{\"id\": 5, \"heading\": \"Welcome\", \"body\": \"World 2 is out\"}]");
            using Setting url = new Setting(BritetoMessageManager.MESSAGES_URL_ENVIRONMENT_VARIABLE, server.Url);
            StartScene.Build();
            Engine.Run(4f);
            SkipGameIntro();
            Launch();
            BritetoMessagePopup news = Shown(server, 1);
            Assert.Equal("Welcome", news.Heading.text);
            // The message covers the screen until it is closed.
            Assert.False(UIInput.Click("ButtonWorldSelect"));
            Assert.True(UIInput.Click(news.ButtonOK));

            // On to world select, whose menu has the restore button.
            Assert.True(ClickWhenReached("ButtonWorldSelect"));
            Assert.True(RunUntilAnswered(() => FlipperManager.Instance.State == FlipperManager.GameState.WORLDSELECT));
            Assert.True(ClickWhenReached("ButtonMenu"));
            Assert.True(ClickWhenReached("ButtonRestoreTransactions"));
            BritetoMessagePopup restore = Shown(server, 1);
            Assert.Equal("Restore Purchases", restore.Heading.text);
            Assert.True(UIInput.Click(restore.ButtonOK));
            Engine.Run(0.5f);
            Assert.False(UI.Instance.ScreenMessages.Background.activeSelf);
            // An offline message has no server id: the last news message shown stays the one to ask after.
            Assert.Equal(5, PlayerPrefs.GetInt("lastMsgID"));
            Assert.Empty(Errors);
        }
    }
}
