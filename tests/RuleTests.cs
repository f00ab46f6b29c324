using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using VI_Millionaire;
using Xunit;

namespace Tests
{
    /// <summary>The rules the jobs rest on: speech, keys, the screen stack, hooks, search, text, reads and strings.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Counted by the Harmony postfix below; it is static and shared across tests, so it is
        /// reset to zero just before the call it measures.
        /// </summary>
        private static int loadScreenShown;

        /// <summary>
        /// Harmony postfix methods must be static; the installer finds this one by name on
        /// RuleTests.
        /// </summary>
        private static void LoadScreenShown() => loadScreenShown++;

        /// <summary>
        /// Throws if nothing has been spoken yet, so callers speak or run a frame first.
        /// </summary>
        private static string Last(Session s) => s.Spoken[s.Spoken.Count - 1];

        /// <summary>Pushes the screen and lets a frame speak its opening.</summary>
        private static T Open<T>(Session s, T screen) where T : AccessScreen
        {
            // Pushing alone speaks nothing; one frame must pass before the opening is heard.
            ScreenStack.Push(screen);
            s.Run("wait 1");
            return screen;
        }

        // ---- Speech ----

        [Fact]
        public void SpeechJoinsOneBatchIntoOneUtterance()
        {
            using (var s = new Session())
            {
                // The session may already have spoken, so the count is compared against this
                // baseline.
                int before = s.Spoken.Count;
                Speech.Say("Question 3");
                Speech.Say("Which city?");
                Speech.Say("Paris");
                Speech.Flush();

                Assert.Equal(before + 1, s.Spoken.Count);
                Assert.Equal("Question 3. Which city? Paris", Last(s));
            }
        }

        [Fact]
        public void SpeechDropsTheSameLineWithinTheWindowOnly()
        {
            using (var s = new Session())
            {
                Speech.SayNow("Paris");
                // The repeat is dropped six waits later but spoken again two waits after that, so
                // the window ends between the two.
                s.Run("wait 6");
                Speech.SayNow("Paris");
                Assert.Single(s.Spoken, "Paris");

                s.Run("wait 2");
                Speech.SayNow("Paris");
                Assert.Equal(2, s.Spoken.Count(line => line == "Paris"));
            }
        }

        [Fact]
        public void SpeechHistoryAnnouncesItsEndsWithoutRecordingThem()
        {
            using (var s = new Session())
            {
                // Clears history so it holds exactly the two lines below.
                Speech.Reset();
                Speech.SayNow("One");
                Speech.SayNow("Two");

                // At either end the line is prefixed with Newest or Oldest, yet History keeps only
                // the plain lines.
                Speech.HistoryForward();
                Assert.Equal("Newest. Two", Last(s));
                Speech.HistoryBack();
                Assert.Equal("One", Last(s));
                Speech.HistoryBack();
                Assert.Equal("Oldest. One", Last(s));
                Assert.Equal(new[] { "One", "Two" }, Speech.History);
            }
        }

        // ---- AccessRouter ----

        [Fact]
        public void RouterAsksGlobalKeysThenContextHandlersThenTheTopScreen()
        {
            using (var s = new Session())
            {
                var screen = Open(s, new TestScreen("Test"));
                var seen = new List<KeyCode>();
                // Returning true consumes the key, so DownArrow never reaches the screen, while F1
                // is still answered first as a global key.
                Func<AccessKey, bool> takeAll = key => { seen.Add(key.Code); return true; };
                AccessRouter.ContextHandlers.Add(takeAll);
                // ContextHandlers is static; the handler must be removed or it would swallow keys
                // in later tests.
                try
                {
                    Assert.Equal("Test. Alpha. 1 of 10", s.Run("F1"));
                    s.Run("DownArrow");
                    Assert.Equal(new[] { KeyCode.DownArrow }, seen);
                    Assert.Equal(0, screen.SelectedIndex);
                }
                finally { AccessRouter.ContextHandlers.Remove(takeAll); }
            }
        }

        [Fact]
        public void RouterClosesOnEscapeOnlyWhenTheScreenLeavesIt()
        {
            using (var s = new Session())
            {
                var screen = Open(s, new TestScreen("Test"));
                // Typing starts a search, and the first Escape clears it instead of closing the
                // screen.
                s.Run("B");
                Assert.Equal(1, screen.SelectedIndex);

                Assert.Equal("Search cleared", s.Run("Escape"));
                Assert.True(ScreenStack.IsOpen(screen));

                Assert.Equal("Menu closed", s.Run("Escape"));
                Assert.False(ScreenStack.IsOpen(screen));
            }
        }

        [Fact]
        public void RouterRepeatsAHeldArrowAfterTheDelayThenAtTheInterval()
        {
            using (var s = new Session())
            {
                var screen = Open(s, new TestScreen("Test"));
                // Eight frames end before the repeat delay, so only the press itself moves the
                // selection.
                s.Run("hold DownArrow 8");
                Assert.Equal(1, screen.SelectedIndex);

                // Pressed at 0 s, repeated at 0.40, 0.55, 0.70 and 0.85 s of a 0.95 s hold.
                s.Run("hold DownArrow 20");
                Assert.Equal(6, screen.SelectedIndex);
            }
        }

        // ---- ScreenStack ----

        [Fact]
        public void PushingTheTopScreenAgainRefreshesAndReannounces()
        {
            using (var s = new Session())
            {
                var screen = Open(s, new TestScreen("Fruit", "Apple", "Pear"));
                // Pushing the same top screen again rereads its labels without opening it a second
                // time or adding depth.
                screen.Labels[0] = "Avocado";
                ScreenStack.Push(screen);

                Assert.Equal("Fruit. Avocado. 1 of 2", s.Run("wait 1"));
                Assert.Equal(1, screen.Opened);
                Assert.Equal(1, ScreenStack.Depth);
            }
        }

        [Fact]
        public void ClosingALowerScreenClosesEverythingAboveIt()
        {
            using (var s = new Session())
            {
                var a = Open(s, new TestScreen("A", "Apple"));
                var b = Open(s, new TestScreen("B", "Bee"));
                var c = Open(s, new TestScreen("C", "Cat"));

                // Closing B also removes C above it, and A is announced again.
                ScreenStack.Close(b);

                Assert.Same(a, ScreenStack.Top);
                Assert.Equal(1, ScreenStack.Depth);
                Assert.False(b.IsActive || c.IsActive);
                Assert.Equal("A. Apple. 1 of 1", s.Run("wait 1"));
            }
        }

        [Fact]
        public void TheRoutersTickDropsAScreenThatIsNoLongerValid()
        {
            using (var s = new Session())
            {
                var a = Open(s, new TestScreen("A", "Apple"));
                var b = Open(s, new TestScreen("B", "Bee"));
                var c = Open(s, new TestScreen("C", "Cat"));

                // Unlike Close, dropping an invalid screen leaves the screens above it open.
                b.Valid = false;
                s.Run("wait 1");

                Assert.False(ScreenStack.IsOpen(b) || b.IsActive);
                Assert.Same(c, ScreenStack.Top);
                Assert.Equal(2, ScreenStack.Depth);
                Assert.True(ScreenStack.IsOpen(a));
            }
        }

        // ---- HookInstaller ----

        [Fact]
        public void HookInstallerSkipsWhatIsMissingOrAmbiguous()
        {
            using (var s = new Session())
            {
                // Three refusals in turn: an unknown type, an unknown method and a name with two
                // overloads; each adds to Skipped.
                var install = new HookInstaller(new Harmony("tests.hooks"));
                try
                {
                    Type patch = typeof(RuleTests);
                    Assert.False(install.Postfix("NoSuchType", "Start", patch, nameof(LoadScreenShown)));
                    Assert.False(install.Postfix("LoadScreen", "NoSuchMethod", patch, nameof(LoadScreenShown)));
                    Assert.False(install.Postfix("LoadScreen", "DisplayLoadScreen", patch, nameof(LoadScreenShown)));
                    Assert.Equal(3, install.Skipped);
                    Assert.Contains("WARN: Skipped LoadScreen.DisplayLoadScreen: 2 overloads", s.Output.ToString());

                    // With the extra argument the same overloaded name resolves and the postfix
                    // applies.
                    Assert.True(install.Postfix("LoadScreen", "DisplayLoadScreen", patch, nameof(LoadScreenShown), 1));
                    loadScreenShown = 0;
                    s.Run("LoadScreen.DisplayLoadScreen 1");
                    Assert.Equal(1, loadScreenShown);
                    Assert.Equal(1, install.Applied);
                }
                finally { new Harmony("tests.hooks").UnpatchAll("tests.hooks"); }
            }
        }

        // ---- TypeaheadSearchHelper ----

        [Fact]
        public void TypeaheadMatchesLabelsAndWordsAndWrapsAmongMatches()
        {
            var labels = new List<string> { "Play", "Play online", "Leaderboard", "Lifeline shop", "Options" };
            var search = new TypeaheadSearchHelper();
            int index;

            // The match is case-insensitive and also starts at words, so 'O' finds "Play online"
            // (1) and "Options" (4); the next and previous matches wrap between them.
            Assert.True(search.ProcessCharacterInput('O', labels, out index));
            Assert.Equal(1, index);
            Assert.Equal(4, search.GetNextMatch(1));
            Assert.Equal(1, search.GetNextMatch(4));
            Assert.Equal(4, search.GetPreviousMatch(1));

            // "op" starts no word of "Play online", which leaves only "Options".
            Assert.True(search.ProcessCharacterInput('p', labels, out index));
            Assert.Equal(4, index);
            // The failed character is still kept in the search text.
            Assert.False(search.ProcessCharacterInput('x', labels, out index));
            Assert.Equal("opx", search.LastFailedSearch);
            Assert.True(search.HasNoMatches);

            Assert.True(search.ProcessBackspace(labels, out index));
            Assert.Equal(4, index);
            Assert.False(search.HasNoMatches);
        }

        // ---- MenuHelper ----

        [Fact]
        public void MenuHelperJoinSkipsEmptiesAndPunctuatesOnlyWhereMissing()
        {
            // The empty, null and blank parts are skipped, and no period follows "Which city?"
            // because it already ends in punctuation.
            Assert.Equal("Question 3. Which city? Paris", MenuHelper.Join("Question 3", "", null, " ", "Which city?", "Paris"));
        }

        [Fact]
        public void MenuHelperCleanStripsTagsKeepsALoneBracketAndFoldsLines()
        {
            // A lone "<" is not a tag, and the run of line breaks becomes a single space.
            Assert.Equal("Bold and 2 < 3 next", MenuHelper.Clean("<b>Bold</b> and 2 < 3\r\n\nnext"));
        }

        [Fact]
        public void MenuHelperHumanizeSplitsUnderscoresAndCaseChanges()
        {
            Assert.Equal("Game Over", MenuHelper.Humanize("GAME_OVER"));
            Assert.Equal("Question Timer", MenuHelper.Humanize("QuestionTimer"));
        }

        [Fact]
        public void MenuHelperSliderPercentScalesClampsAndCopesWithNoRange()
        {
            Assert.Equal(50, MenuHelper.SliderPercent(0.5f, 0f, 1f));
            // 15 on a 0 to 10 slider clamps to 100.
            Assert.Equal(100, MenuHelper.SliderPercent(15f, 0f, 10f));
            // With min equal to max, 0.5 reads as 50 and 75 stays 75.
            Assert.Equal(50, MenuHelper.SliderPercent(0.5f, 0f, 0f));
            Assert.Equal(75, MenuHelper.SliderPercent(75f, 0f, 0f));
        }

        // ---- Gameplay ----

        [Fact]
        public void GameplayOrdersTheLadderLowestFirstAndWalksAwayWithTheRungBelow()
        {
            using (var s = new Session())
            {
                s.Run("AnswerStep.StartStep");
                List<Gameplay.Rung> ladder = Gameplay.Ladder();
                Assert.Equal("€100", ladder[0].Text);
                // The lowest rung carries the game's index 14, while the list runs lowest first.
                Assert.Equal(14, ladder[0].Index);
                Assert.Equal("€1,000,000", ladder[ladder.Count - 1].Text);
                Assert.Equal(1, Gameplay.QuestionNumber());

                s.Run("AnswerStep.StartStep", "AnswerStep.StartStep");
                Assert.Equal(3, Gameplay.QuestionNumber());
                // On question 3 the walk-away prize is that of question 2.
                Assert.Equal("€200", Gameplay.WalkAwayPrize());
            }
        }

        [Fact]
        public void GameplayReadsMinutesAndSecondsFromTheTimerText()
        {
            using (var s = new Session())
            {
                // 1 minute and 5 seconds, so 60 + 5 = 65.
                UIController.sInstance.mAnswerTimerText.text = "1:05";
                Assert.Equal(65, Gameplay.SecondsRemaining());
            }
        }

        // ---- Loc ----

        [Fact]
        public void LocFallsBackToTheKeyNameAndReturnsABadTemplateRaw()
        {
            using (var s = new Session())
            {
                Loc.Current = Loc.Lang.German;
                try
                {
                    // An undefined Str value has no name, so its number is returned.
                    Assert.Equal("999", Loc.Get((Str)999));
                    // One argument for three placeholders makes the template malformed, so it
                    // comes back unformatted and a warning is logged.
                    Assert.Equal("{0} von {1} Treffern für {2}", Loc.Format(Str.MatchesFor, 1));
                    Assert.Contains("WARN: Malformed localisation template for MatchesFor", s.Output.ToString());
                }
                finally { Loc.Current = Loc.Lang.English; }
            }
        }

        // ---- GameReflect ----

        [Fact]
        public void GameReflectAnswersMissingThingsWithTheFallback()
        {
            var step = new PyramidStep { mValue = new Text { text = "€100" } };

            Assert.Equal(7, GameReflect.Get(null, "mValue", 7));
            Assert.Equal(7, GameReflect.Get(step, "mMissing", 7));
            Assert.Null(GameReflect.GetMember(null, "mValue"));
            Assert.Null(GameReflect.GetMember(step, "mMissing"));
            // A null target returns the fallback even for a method every object has.
            Assert.Equal(-1, GameReflect.InvokeResult(null, "GetHashCode", -1));
            Assert.Equal(-1, GameReflect.InvokeResult(step, "NoSuchMethod", -1));
            Assert.Equal("", GameReflect.TextField(null, "mValue"));
            Assert.Equal("", GameReflect.TextField(step, "mMissing"));
            Assert.Equal("€100", GameReflect.TextField(step, "mValue"));
        }

        [Fact]
        public void GameReflectTreatsADestroyedObjectAsGone()
        {
            var text = new Text { text = "Paris" };
            Assert.True(GameReflect.Alive(text));

            // A destroyed object counts as gone even though the C# reference is still held.
            UnityEngine.Object.Destroy(text);
            Assert.False(GameReflect.Alive(text));
            Assert.Equal("", GameReflect.TextOf(text));
        }
    }
}
