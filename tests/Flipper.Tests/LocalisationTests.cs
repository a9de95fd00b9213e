using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Briteto;
using Flipper.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Flipper.Tests
{
    /// <summary>
    /// The test data in Data/ stands for a Resources file during a test; the file it replaced is
    /// put back afterwards (the language setting too).
    /// </summary>
    public class LocalisationTests : GameTest, IDisposable
    {
        public class Item
        {
            public string Name { get; set; }
            [DatatableKey] public int Id { get; set; }
            public float Scale { get; set; }
        }

        readonly List<(string path, byte[] bytes, DateTime time)> replaced = new List<(string, byte[], DateTime)>();

        void PutResource(string dataFile, string resourcePath)
        {
            string target = Path.Combine(AppContext.BaseDirectory, "Resources", resourcePath);
            replaced.Add(File.Exists(target) ? (target, File.ReadAllBytes(target), File.GetLastWriteTimeUtc(target)) : (target, null, default));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", dataFile), target, true);
            // Older than the game's file, so a later build copies that back if this test is killed.
            File.SetLastWriteTimeUtc(target, new DateTime(2000, 1, 1));
        }

        void IDisposable.Dispose()
        {
            Dispose();
            foreach ((string path, byte[] bytes, DateTime time) in replaced)
            {
                if (bytes == null) File.Delete(path);
                else { File.WriteAllBytes(path, bytes); File.SetLastWriteTimeUtc(path, time); }
            }
            Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", null);
        }

        void StartLocalisation(string language, bool testData = true)
        {
            Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", language);
            if (testData) PutResource("Localisation.csv", "Game/Localisation/Common.csv");
            GameObject.Instantiate(Resources.Load<GameObject>("LibContent/Managers/LocalisationManager"));
            LocalisationManager.Initialise();
            Engine.Frame();
        }

        static void Load(IEnumerator coroutine)
        {
            while (coroutine.MoveNext()) { }
        }

        [Theory]
        [InlineData("English", "Hello")]
        [InlineData("Japanese", "Hello")]
        [InlineData("French", "Bonjour")]
        [InlineData("German", "Bonjour")]
        public void TheSystemLanguagePicksAColumnAndTheFirstRowOfAnIdWins(string language, string greeting)
        {
            StartLocalisation(language);
            Assert.Equal(greeting, LocalisationManager.Get("greeting"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ScreensGetTheirTextAndAnUnknownIdComesBackAsWritten()
        {
            StartLocalisation("French");
            Assert.Equal("Forêt", HelperFunctions.Localise(FlipperLevelManager.LevelTheme.World_01.ToString(), "world_select_", string.Empty));
            Assert.Equal("Missing_Id", HelperFunctions.Localise("Missing_Id"));

            GameObject title = new GameObject("Title");
            title.AddComponent<Text>().text = "GREETING";
            title.AddComponent<LocaliseText>();
            Engine.Frame();
            Assert.Equal("Bonjour", title.GetComponent<Text>().text);
        }

        [Fact]
        public void InFrenchTheWorldSelectAndAFailedPurchaseShowTheShippedTable()
        {
            Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", "French");
            StartScene.Build();
            Engine.Run(4f);
            Assert.True(UIInput.Click("ButtonNextWorld"));
            Engine.Run(2f);
            Assert.Equal("Pics glacés", UI.Instance.ScreenWorldSelect.worldText.text);

            Assert.True(UIInput.Click("ButtonPurchaseWorld"));
            Engine.Run(5f);
            ScreenPurchaseIAP screen = UI.Instance.ScreenPurchaseIAPDisplay;
            Assert.Equal("Achat échoué", screen.HeadingText.text);
            Assert.Equal("Pics glacés", screen.BodyText.text);
            Assert.Equal("Fermer", screen.ButtonFailedText.text);
            Assert.Empty(Errors);
        }

        [Fact]
        public void DatatablesReadTypedRowsFromACsv()
        {
            PutResource("Items.csv", "Tests/Items.csv");
            Datatable<Item> table = new Datatable<Item>();
            Load(table.LoadCoroutine("Tests/Items"));
            Assert.Equal(2, table.GetRecordCount());
            Assert.Equal("Big, red scarf", table.GetRecordByIndex(1).Name);
            Assert.Equal(12, table.GetRecordByIndex(1).Id);
            Assert.Equal(0.25f, table.GetRecordByIndex(1).Scale);

            DatatableKeyed<int, Item> keyed = new DatatableKeyed<int, Item>();
            Load(keyed.LoadCoroutine("Tests/Items"));
            Assert.Equal(2, keyed.GetRecordCount());
            Assert.Equal("Hat", keyed.GetRecordByKey(7).Name);
            Assert.Equal(1.5f, keyed.GetRecordByKey(7).Scale);
            Assert.Null(keyed.GetRecordByKeyUnchecked(8));
        }
    }
}
