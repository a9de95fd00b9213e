/*
 * Checks the language tables end to end: the system language picks a column of Common.csv; the
 * Localise helper and LocaliseText look ids up; world select and the purchase screen show French
 * text; the CSV reader keeps a row whose last cell is empty; and typed datatables read rows under
 * a comma-decimal culture. The language comes from the UNITY_SYSTEM_LANGUAGE environment variable,
 * which is set before the manager is created and cleared in Dispose after each test. Load drains
 * coroutine loaders synchronously.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Briteto;
using Flipper.Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Flipper.Tests
{
    /// <summary>
    /// The shipped Common.csv read in the system language of the setting (put back afterwards); the
    /// test table Data/Items.csv loads from Resources/Tests.
    /// </summary>
    public class LocalisationTests : GameTest, IDisposable
    {
        /// <summary>
        /// Row type for Tests/Items: Name, Id and Scale come from the table's columns, and Id,
        /// marked DatatableKey, is the key DatatableKeyed looks records up by.
        /// </summary>
        public class Item
        {
            public string Name { get; set; }
            [DatatableKey] public int Id { get; set; }
            public float Scale { get; set; }
        }

        /// <summary>
        /// Runs the base Dispose first, then clears the language variable so the next test starts
        /// without one.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose();
            Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", null);
        }

        /// <summary>
        /// The variable must be set before the prefab is instantiated and Initialise runs, and one
        /// frame is run before any lookup.
        /// </summary>
        void StartLocalisation(string language)
        {
            Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", language);
            GameObject.Instantiate(Resources.Load<GameObject>("LibContent/Managers/LocalisationManager"));
            LocalisationManager.Initialise();
            Engine.Frame();
        }

        /// <summary>
        /// Steps MoveNext until the coroutine ends, all in one call; yielded values are not waited
        /// on.
        /// </summary>
        static void Load(IEnumerator coroutine)
        {
            while (coroutine.MoveNext()) { }
        }

        [Theory]
        [InlineData("French", "Jouer")]
        [InlineData("Japanese", "Play")]
        public void TheSystemLanguagePicksItsColumnAndOneTheGameLacksTheFirst(string language, string play)
        {
            // French has its own column and gives Jouer; Japanese falls back to the first language
            // column's Play, and no error is logged.
            StartLocalisation(language);
            Assert.Equal(play, LocalisationManager.Get("hud_play"));
            Assert.Empty(Errors);
        }

        [Fact]
        public void ScreensGetTheirTextAndAnUnknownIdComesBackAsWritten()
        {
            StartLocalisation("French");
            // The id is built from the theme name World_01 with the world_select_ prefix and an
            // empty suffix.
            Assert.Equal("Pics glacés", HelperFunctions.Localise(FlipperLevelManager.LevelTheme.World_01.ToString(), "world_select_", string.Empty));
            // An id with no row comes back unchanged.
            Assert.Equal("Missing_Id", HelperFunctions.Localise("Missing_Id"));

            GameObject title = new GameObject("Title");
            // The upper-case HUD_PLAY still resolves to hud_play's French text once a frame has
            // run.
            title.AddComponent<Text>().text = "HUD_PLAY";
            title.AddComponent<LocaliseText>();
            Engine.Frame();
            Assert.Equal("Jouer", title.GetComponent<Text>().text);
        }

        [Fact]
        public void InFrenchTheWorldSelectAndAFailedPurchaseShowTheShippedTable()
        {
            Environment.SetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE", "French");
            StartScene.Build();
            Engine.Run(4f);
            SkipGameIntro();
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
        public void ARowEndingBeforeItsLanguageCellGivesAnEmptyText()
        {
            // ReadCSV is private and static, so it is reached by reflection and given the raw text
            // and the column name.
            MethodInfo readCsv = typeof(LocalisationManager).GetMethod("ReadCSV", BindingFlags.NonPublic | BindingFlags.Static);
            // hud_new's row ends with a comma and no fr text, and the reader must map it to an
            // empty string rather than leave the key out.
            string csv = "id,en_us,fr\r\nhud_play,Play,Jouer\r\nhud_new,New,\r\n";
            Dictionary<string, string> table = (Dictionary<string, string>)readCsv.Invoke(null, new object[] { csv, "fr" });
            Assert.Equal("Jouer", table["hud_play"]);
            Assert.Equal("", table["hud_new"]);
        }

        /// <summary>The table ends with a line break, as the game's tables ship, and loads on a device whose
        /// locale writes a decimal comma.</summary>
        [Fact]
        public void DatatablesReadTypedRowsFromACsv()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // Under de-DE, 0.25 would be written 0,25, so this checks that the values parse
            // independently of the current culture; the original culture is put back at the end.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Datatable<Item> table = new Datatable<Item>();
            Load(table.LoadCoroutine("Tests/Items"));
            Assert.Equal(2, table.GetRecordCount());
            // Index 1 is the second row, and its name keeps the comma inside it as one field.
            Assert.Equal("Big, red scarf", table.GetRecordByIndex(1).Name);
            Assert.Equal(12, table.GetRecordByIndex(1).Id);
            Assert.Equal(0.25f, table.GetRecordByIndex(1).Scale);

            DatatableKeyed<int, Item> keyed = new DatatableKeyed<int, Item>();
            Load(keyed.LoadCoroutine("Tests/Items"));
            Assert.Equal(2, keyed.GetRecordCount());
            Assert.Equal("Hat", keyed.GetRecordByKey(7).Name);
            Assert.Equal(1.5f, keyed.GetRecordByKey(7).Scale);
            // 8 is not a key, so the unchecked lookup gives null.
            Assert.Null(keyed.GetRecordByKeyUnchecked(8));
            CultureInfo.CurrentCulture = culture;
        }
    }
}
