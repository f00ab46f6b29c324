/*
 * Runs the mod as a player would, through the host: each test opens a Session, feeds it command
 * lines of the kinds Runner.Execute reads, and checks the speech that Run returns, with several
 * announcements joined by line breaks. A command is a key chord such as Shift+Comma, wait or hold
 * with a frame count, prefs with an entry name and value, scene with a name, or Type.Method with
 * arguments, which calls that method on the live game object. Expected text comes from the content
 * GameScene.Build puts in the scene, such as three questions, a fifteen-step prize pyramid,
 * eighteen leaderboard rows and four online players. A frame is Runner.FrameSeconds long, 0.05
 * seconds, so twenty frames make one second of game time. Tests also read game fields through
 * UIController.sInstance and the mod's screen stack.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using MelonLoader;
using VI_Millionaire;
using Xunit;

namespace Tests
{
    /// <summary>One test for each job the mod does, run from the host as a player would.</summary>
    public class JobTests
    {
        /// <summary>
        /// Read afresh on every use, because each build of the scene assigns a new controller to
        /// UIController.sInstance.
        /// </summary>
        private static UIController Controller => UIController.sInstance;

        [Fact]
        public void StartUp()
        {
            using (var s = new Session())
            {
                Assert.Contains("HOST: loaded VI Millionaire 1.0.0 by norvario", s.Output.ToString());
                // The exact count of installed hooks is pinned here, so adding or removing a hook
                // in the mod means changing this number, and any skipped hook fails the test.
                Assert.Contains("Hooks installed: 87, skipped: 0.", s.Output.ToString());
                Assert.True(AccessRouter.Enabled);
                // Spoken holds every announcement so far, and only the ready message may be heard
                // before any command runs.
                Assert.Equal(new[] { "Millionaire accessibility ready. Press F6 for the key list" }, s.Spoken);
            }
        }

        [Fact]
        public void GlobalKeys()
        {
            using (var s = new Session())
            {
                s.Run("MenuCredit.StartStep", "MenuCredit.PopulateCredits", "wait 10");
                // F1 and F2 both give the screen title with the focused line, so these two
                // assertions expect the same text.
                Assert.Equal("Credits. Made by. 1 of 8", s.Run("F1"));
                Assert.Equal("Credits. Made by. 1 of 8", s.Run("F2"));
                // F3 turns speech off; while it is off F1 yields no speech at all, and F3 again
                // announces that speech is back.
                Assert.Equal("Speech off", s.Run("F3"));
                Assert.Equal("", s.Run("wait 10", "F1"));
                Assert.Equal("Speech on", s.Run("F3"));

                // F6 reads the key list for the focused screen, opening with the credits' own keys
                // and closing with the end marker.
                string help = s.Run("wait 10", "F6");
                Assert.StartsWith("Millionaire accessibility keys. Credits. Up and down read the credits one line at a time.", help);
                Assert.EndsWith("End of key list", help);

                // F7 writes a text dump of the screen under the local application data folder,
                // where the focused line is marked with an arrow prefix.
                Assert.StartsWith("Screen written to ", s.Run("F7"));
                string dump = File.ReadAllText(Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VI_Millionaire", "screen_dump.txt"));
                Assert.Contains("Screen: Credits", dump);
                Assert.Contains(" > Made by", dump);

                // Comma and Period step back and forward through the spoken history, and Shift
                // with either jumps to its oldest or newest entry; after F7 one step back is the
                // key list, and one step forward from the oldest is the empty credits screen read
                // by MenuCredit.StartStep.
                Assert.Equal(help, s.Run("Comma"));
                Assert.Equal("Oldest. Millionaire accessibility ready. Press F6 for the key list", s.Run("Shift+Comma"));
                Assert.Equal("Credits. Nothing here", s.Run("Period"));
                Assert.StartsWith("Newest. Screen written to ", s.Run("Shift+Period"));
            }
        }

        [Fact]
        public void ListNavigation()
        {
            using (var s = new Session())
            {
                s.Run("MenuCredit.StartStep", "MenuCredit.PopulateCredits");
                // The credit text has nine lines, but the list counts eight: the blank line is
                // dropped and the bold tags around Made by are not read.
                Assert.Equal("Game design. 2 of 8", s.Run("DownArrow"));
                Assert.Equal("Thanks for playing. 8 of 8", s.Run("End"));
                // Without WrapNavigation, a move past the last item stays there and says so before
                // repeating the item.
                Assert.Equal("End of list. Thanks for playing. 8 of 8", s.Run("DownArrow"));
                Assert.Equal("Made by. 1 of 8", s.Run("Home"));
                // Letters search the list; a letter with no match leaves the focus where it was,
                // and Backspace removing it reads the focused item again.
                Assert.Equal("No matches for z", s.Run("z"));
                Assert.Equal("Made by. 1 of 8", s.Run("Backspace"));
                // Matching is by word start: e finds the three Example lines but not Game design,
                // whose e is only inside words, and Down then moves among the matches.
                Assert.Equal("Ada Example. 1 of 3 matches for e", s.Run("e"));
                Assert.Equal("Ben Example. 2 of 3 matches for e", s.Run("DownArrow"));
                Assert.Equal("Search cleared", s.Run("Escape"));
                // The arrow goes down on the first of ten held frames, half a second, and one more
                // step is expected from key repeat before release: Ben Example at 5 moves to Music
                // at 6, then to Cleo Example at 7.
                Assert.Equal("Music. 6 of 8\nCleo Example. 7 of 8", s.Run("hold DownArrow 10"));

                // With wrapping on and positions off, Up from the first item goes to the last, and
                // the item is read without its place.
                s.Run("prefs WrapNavigation true", "prefs AnnouncePosition false", "Home");
                Assert.Equal("Thanks for playing", s.Run("UpArrow"));

                // L opens the prize ladder over the question, and Escape closes it again.
                s.Run("AnswerStep.StartStep", "L");
                Assert.True(ScreenStack.IsOpen(LadderScreen.Instance));
                s.Run("Escape");
                Assert.False(ScreenStack.IsOpen(LadderScreen.Instance));
            }
        }

        [Fact]
        public void MainMenu()
        {
            using (var s = new Session())
            {
                // The scene holds eight menu entries, but the list counts seven and leaves out
                // Extra content.
                Assert.Equal("Main menu. Play. 1 of 7", s.Run("MainMenu.StartStep"));
                Assert.Equal("Play online. 2 of 7", s.Run("MainMenu.MoveInMenu 1"));
                Assert.Equal("Quit. 7 of 7", s.Run("End"));
                var menu = (MainMenu)UnityEngine.Object.FindObjectOfType(typeof(MainMenu));
                // The mod's End also moves the game: mFirstHighlighted is the game's own index, 7
                // for Quit among the eight entries counted from 0.
                Assert.Equal(7, menu.mFirstHighlighted);
                // A game move onto the skipped entry still names it, with a warning and no place
                // in the list.
                Assert.Equal("Extra content. warning, not accessible", s.Run("MainMenu.MoveInMenu -1"));
                // The game's HighlightSelected on the entry it already has adds no speech.
                Assert.Equal("", s.Run("wait 10", "MainMenu.HighlightSelected"));
                // From Extra content at game index 6, a move of -2 reaches index 4, Options; since
                // the skipped entry comes after it, its place is index plus one, 5 of 7.
                Assert.Equal("Options. 5 of 7", s.Run("MainMenu.MoveInMenu -2"));
            }
        }

        [Fact]
        public void SimpleChoiceAndOption()
        {
            using (var s = new Session())
            {
                // The page title comes from SelectionMode.GAME_MODE, and the TIMER and NO_TIMER
                // choices get an extra note on the countdown, while the player-count choices below
                // get none.
                Assert.Equal("Game Mode. With countdown. countdown on. 1 of 2", s.Run("SimpleChoice.StartStep"));
                Assert.Equal("Without countdown. no countdown. 2 of 2", s.Run("SimpleChoice.MoveInMenuSimple 1"));
                Assert.Equal("Players. One player. 1 of 2", s.Run("SimpleOption.StartStep"));
                // The game's HighlightSelected on the first entry is silent, so only the move to
                // the second is heard.
                Assert.Equal("Two players. 2 of 2", s.Run("SimpleOption.HighlightSelected", "SimpleOption.MoveInMenuSimple 1"));
            }
        }

        [Fact]
        public void LanguagePicker()
        {
            using (var s = new Session())
            {
                // Entries map to Country by their place in the list, so index 1 is Deutsch.
                Assert.Equal("English. 1 of 5", s.Run("LanguageStep.StartStep", "LanguageStep.ShowHideOrange 0"));
                Assert.Equal("Deutsch. 2 of 5", s.Run("LanguageStep.ShowHideOrange 1"));
                Assert.Equal("Deutsch", s.Run("LanguageStep.FinishStep"));
                // Finishing the step on Deutsch switches the mod's own language to German, and F1
                // then answers in German.
                Assert.Equal(Loc.Lang.German, Loc.Current);
                Assert.Equal("Nichts vorhanden", s.Run("F1"));
            }
        }

        [Fact]
        public void Options()
        {
            using (var s = new Session())
            {
                // CurrentInit 0 opens the audio page, the first of the option pages.
                Assert.Equal("Options. Audio. Audio. 1 of 1", s.Run("MenuOption.CurrentInit 0"));
                // Percentages are the slider value over its maxValue: 0.5 of 1 is 50%, 7 of 10 is
                // 70%, and AddRemove 1 on the voices slider makes 8 of 10, or 80%.
                Assert.Equal("Audio. Sound Effects: 50%. 2 of 3", s.Run("OptionAudio.MoveInMenuSimple 1"));
                Assert.Equal("Voices: 70%. 3 of 3", s.Run("DownArrow"));
                Assert.Equal("Voices: 80%. 3 of 3", s.Run("OptionAudio.AddRemove 1"));
                Assert.Equal("Video. 1 of 1", s.Run("MenuOption.CurrentInit 1"));
                // Each video row starts on its first choice, as GameScene's Choices helper sets
                // it, so UpdateValue 1 on the resolution row moves to 1280 x 720.
                Assert.Equal("Video. Resolution: 1280 x 720. 1 of 3", s.Run("OptionVideo.UpdateValue 1"));
                Assert.Equal("Quality: High. 2 of 3", s.Run("DownArrow"));
                Assert.Equal("Quality: Medium. 2 of 3", s.Run("OptionVideo.UpdateValue 1"));
                // Opening the video page closes the audio page's screen.
                Assert.False(ScreenStack.IsOpen(OptionsPageScreen.Audio));
            }
        }

        [Fact]
        public void Credits()
        {
            using (var s = new Session())
            {
                // Until PopulateCredits fills the text, the credits screen is empty; the list is
                // read once the lines arrive.
                Assert.Equal("Credits. Nothing here", s.Run("MenuCredit.StartStep"));
                Assert.Equal("Credits. Made by. 1 of 8", s.Run("MenuCredit.PopulateCredits"));
                Assert.Equal("Game design. 2 of 8", s.Run("DownArrow"));
                Assert.Equal("Ada Example. 3 of 8", s.Run("DownArrow"));
            }
        }

        [Fact]
        public void Leaderboard()
        {
            using (var s = new Session())
            {
                Assert.Equal("Leaderboard. Loading", s.Run("MenuLeaderboard.StartStep"));
                // Rows come ten to a page, so page 0 holds places 1 to 10 and page 1 the eight
                // places left of eighteen; scores fall by 4000 a place from 100000, so Ben has
                // 96000 and Kira, eleventh, has 60000.
                Assert.Equal("Leaderboard. Places 1 to 10. Your place 14. 1. Ada: 100000. 1 of 10", s.Run("MenuLeaderboard.Succeded"));
                Assert.Equal("2. Ben: 96000. 2 of 10", s.Run("MenuLeaderboard.MoveDown"));
                Assert.Equal("Leaderboard. Places 11 to 18. Your place 14. 11. Kira: 60000. 1 of 8", s.Run("MenuLeaderboard.SetNewPage 1"));
                Assert.Equal("12. Leo: 56000. 2 of 8", s.Run("MenuLeaderboard.MoveDown"));
                // SetToPlayerPosition rereads the page and then jumps to place 14, the fourth row
                // of page 1, where Nora's 48000 is marked as the player's own.
                Assert.Equal("Leaderboard. Places 11 to 18. Your place 14. 11. Kira: 60000. 1 of 8. 14. Nora: 48000. you. 4 of 8",
                    s.Run("MenuLeaderboard.SetToPlayerPosition"));
                // A failed load replaces the page with an error message, and FinishStep then
                // closes the leaderboard screen.
                Assert.Equal("Leaderboard. The leaderboard could not be loaded", s.Run("MenuLeaderboard.FailToLoad"));
                s.Run("MenuLeaderboard.FinishStep");
                Assert.False(ScreenStack.IsOpen(LeaderboardScreen.Instance));
            }
        }

        [Fact]
        public void Shop()
        {
            using (var s = new Session())
            {
                // Only Fifty fifty is bought in the scene, so it is read as purchased, while the
                // others give their price.
                Assert.Equal("Balance 1200. Fifty fifty. purchased. 1 of 4", s.Run("MenuShop.StartStep"));
                Assert.Equal("Ask the audience. not purchased. price 300. 2 of 4", s.Run("MenuShop.MoveInMenu 1"));
                // Alt+M holds Left Alt and presses M, and reads the balance alone.
                Assert.Equal("Balance 1200", s.Run("Alt+M"));
                // Return on an item, followed by the game opening its popup, reads the item, its
                // price and the balance, then focuses Cancel, the first popup answer.
                Assert.Equal("Ask the audience. price 300. Balance 1200. Cancel. 1 of 2", s.Run("Return", "MenuShop.HighlightBuy"));
                Assert.Equal("Buy. 2 of 2", s.Run("End"));
                var shop = (MenuShop)UnityEngine.Object.FindObjectOfType(typeof(MenuShop));
                // End in the popup also sets the game's mToBuy flag to true.
                Assert.True(shop.mToBuy);
                // Two announcements joined by a line break: Return reads Buy, then ConfirmBuy
                // reads the item as bought with 1200 - 300 = 900 left.
                Assert.Equal("Buy\nAsk the audience. purchased. Balance 900", s.Run("Return", "MenuShop.ConfirmBuy"));
            }
        }

        [Fact]
        public void PackSelection()
        {
            using (var s = new Session())
            {
                // Five packs plus a Continue entry make six items, and two packs start selected.
                Assert.Equal("Question packs. 2 packs chosen. General knowledge. purchased. selected. 1 of 6", s.Run("PackSelection.StartStep"));
                // Space on a bought pack toggles its selection, here leaving only History chosen.
                Assert.Equal("General knowledge. not selected", s.Run("Space"));
                // With one pack chosen, Return answers with the Continue entry and the minimum of
                // three from mMinToSelect.
                Assert.Equal("Continue. choose at least 3", s.Run("Return"));
                // Three moves down from the first item reach Cinema, the fourth; Split keeps the
                // last of the three announcements.
                Assert.Equal("Cinema. not purchased. price 400. press Space to buy. 4 of 6", s.Run("DownArrow", "DownArrow", "DownArrow").Split('\n').Last());
                // Space on a pack not yet bought opens the buy popup instead of selecting it.
                Assert.Equal("Cinema. price 400. Balance 1000. Cancel. 1 of 2", s.Run("Space"));
                Assert.Equal("Buy. 2 of 2", s.Run("End", "PackSelection.MoveInPopup 1"));
                // Buying takes 400 from the 1000 in this page's wallet, leaving 600.
                Assert.Equal("Cinema. purchased. Balance 600", s.Run("Return", "PackSelection.ConfirmBuy"));
                Assert.Equal("Cinema. selected", s.Run("Space"));
                // Up reaches Science and Space selects it, making History, Science and Cinema the
                // three needed; Return should then leave the focus on Continue with no error
                // logged.
                s.Run("UpArrow", "Space", "Return");
                Assert.Equal("Continue", PackSelectionScreen.Instance.Current.Label);
                Assert.DoesNotContain("ERROR", s.Output.ToString());
            }
        }

        [Fact]
        public void LoadScreen()
        {
            using (var s = new Session())
            {
                // DisplayLoadScreen 1 picks the second tip.
                Assert.Equal("Loading. Tip: the audience is often right on the early questions", s.Run("LoadScreen.DisplayLoadScreen 1"));
                // Within the fifty waited frames the prompt to continue is read, and hiding the
                // load screen is silent and closes its reader.
                Assert.Equal("Press any key to continue", s.Run("wait 50"));
                Assert.Equal("", s.Run("LoadScreen.HideLoadScreen"));
                Assert.False(ScreenStack.IsOpen(LoadScreenReader.Instance));
            }
        }

        [Fact]
        public void CandidateSelect()
        {
            using (var s = new Session())
            {
                Assert.StartsWith("Anna. 1 of 4. age 34. job Nurse. hobby Climbing", s.Run("CandidateSelect.StartStep"));
                Assert.Equal("Chloé. 3 of 4", s.Run("CandidateSelect.UpdateInfo 2"));
                Assert.Equal("Chloé. 3 of 4. age 27. job Architect. hobby Surfing", s.Run("I"));

                // Two quick moves: the roster names each at once, and the card catching up with the
                // first is not read again.
                var step = (CandidateSelect)UnityEngine.Object.FindObjectOfType(typeof(CandidateSelect));
                // These lines set the game's field directly and call no game method, so the names
                // heard after each wait 1 come from the mod watching the field from frame to
                // frame.
                step.mCurrentSelected = 3;
                Assert.Equal("David. 4 of 4", s.Run("wait 1"));
                step.mCurrentSelected = 0;
                Assert.Equal("Anna. 1 of 4", s.Run("wait 1"));
                step.mCandidateInfoContainer.mName.text = "David";
                Assert.Equal("", s.Run("wait 1", "CandidateSelect.UpdateInfo 0"));
                step.mCurrentSelected = 1;
                Assert.Equal("Ben. 2 of 4", s.Run("wait 1"));
            }
        }

        [Fact]
        public void Question()
        {
            using (var s = new Session())
            {
                // The opening readout lists all four answers with letters and the 30 second clock.
                Assert.Equal("Question 1. What is the capital of France?. A. Berlin. B. Paris. C. Madrid. D. Rome. 30 seconds",
                    s.Run("AnswerStep.StartStep"));
                Assert.Equal("B. Paris. 2 of 4", s.Run("DownArrow"));
                // The mod's arrow moves the game's own highlight too, and the game's MoveInAnswer
                // that follows is silent and leaves it at 1.
                Assert.Equal(1, Controller.mCurrentAnswerHighlighted);
                Assert.Equal("", s.Run("UIController.MoveInAnswer 1"));
                Assert.Equal(1, Controller.mCurrentAnswerHighlighted);

                // Fourteen frames after the 50:50 starts, the removed answers are read, followed
                // by the ones left.
                Assert.Equal("C, D removed. Remaining: A. Berlin, B. Paris", s.Run("LifelineStep.StartFiftyFifty", "wait 14"));
                // The wait of 190 frames is 9.5 seconds of game time, and the last thing read is
                // the clock at 20 seconds.
                Assert.Equal("20 seconds", s.Run("wait 190").Split('\n').Last());
                Assert.Equal("20 seconds left", s.Run("T"));
                // R rereads the question, naming the removed answers instead of reading them.
                Assert.Equal("Question 1. What is the capital of France?. A. Berlin. B. Paris. C, D removed", s.Run("R"));
                Assert.Equal("Question 1 of 15", s.Run("N"));
                // M and W read what question 1 is worth, the lowest step at €100, and what is kept
                // so far, which is nothing yet.
                Assert.Equal("Playing for €100", s.Run("M"));
                Assert.Equal("Nothing guaranteed yet", s.Run("W"));
                Assert.Equal("Lifelines. Fifty Fifty, already used. Ask The Audience, available. Phone A Friend, available", s.Run("J"));
                Assert.Equal("No audience results yet", s.Run("P"));
                // B is still highlighted, so Return followed by the game's AnswerSelectionButton
                // locks in Paris; after the win, the next StartStep reads question 2.
                Assert.Equal("Locked in B. Paris", s.Run("Return", "AnswerStep.AnswerSelectionButton"));
                s.Run("StageResultStep.StartVictorySingleResult");
                Assert.Equal("Question 2. Which planet is known as the red planet?. A. Venus. B. Jupiter. C. Mars. D. Saturn. 30 seconds",
                    s.Run("AnswerStep.StartStep", "wait 10"));
            }
        }

        [Fact]
        public void LifelineRow()
        {
            using (var s = new Session())
            {
                s.Run("AnswerStep.StartStep", "LifelineStep.StartFiftyFifty", "wait 14");
                // The game's ShowLifelineHighlight opens the lifeline row on Ask The Audience, the
                // second of three.
                Assert.Equal("Lifelines. Ask The Audience. available. 2 of 3", s.Run("UIController.ShowLifelineHighlight"));
                Assert.Equal("Fifty Fifty. already used. 1 of 3", s.Run("UIController.MoveInLifelines -1"));
                // Return on a used lifeline only repeats that it is used.
                Assert.Equal("Fifty Fifty. already used", s.Run("Return"));
                Assert.Equal("Ask The Audience. available. 2 of 3", s.Run("UIController.MoveInLifelines 1"));
                // End moves to the last lifeline and sets the game's mCurrentLifelineHighlighted
                // to 2.
                Assert.Equal("Phone A Friend. available. 3 of 3", s.Run("End", "wait 1"));
                Assert.Equal(2, Controller.mCurrentLifelineHighlighted);
                // Backspace leaves the row, closing its screen and rereading the question.
                Assert.Equal("Question 1. What is the capital of France?. A. Berlin. B. Paris. C, D removed", s.Run("Backspace"));
                Assert.False(ScreenStack.IsOpen(LifelineScreen.Instance));
            }
        }

        [Fact]
        public void CallAFriend()
        {
            using (var s = new Session())
            {
                s.Run("AnswerStep.StartStep");
                // Mia is built with her name hidden, so the list holds three of the four friends,
                // and the opening readout names the focused one first, then the others.
                Assert.Equal("Phone a friend. Clara. Doctor. 1 of 3. Jonas. History teacher. Paul. Journalist",
                    s.Run("UIController.ShowCallAFriendChoice"));
                Assert.Equal("Clara says B. Paris. and is sure", s.Run("Return", "LifelineStep.CallAFriendAnswer"));
                // P rereads the friend's answer later on.
                Assert.Equal("Clara says B. Paris. and is sure", s.Run("wait 10", "P"));
                s.Run("UIController.HideCallAFriendChoice");
                Assert.False(ScreenStack.IsOpen(CallAFriendScreen.Instance));

                // The game's panel is up before the screen: the screen opens on the game's highlight.
                Controller.mTweenCallAFriendChoice.mForward = true;
                Controller.mCallAFriendHighlighted = 0;
                Assert.Equal("Phone a friend. Clara. Doctor. Jonas. History teacher. 2 of 3. Paul. Journalist",
                    s.Run("UIController.MoveInCallAFriend 1"));
                s.Run("UIController.HideCallAFriendChoice");

                s.Run("UIController.ShowCallAFriendChoice");
                // RightArrow moves the mod's focus and sets mCallAFriendHighlighted to 1, and the
                // game's own MoveInCallAFriend 1 right after adds no speech and leaves it at 1.
                Assert.Equal("Jonas. History teacher. 2 of 3", s.Run("RightArrow", "UIController.MoveInCallAFriend 1"));
                Assert.Equal(1, Controller.mCallAFriendHighlighted);
                Assert.Equal("Paul. Journalist. 3 of 3", s.Run("UIController.MoveInCallAFriend 1", "prefs LinearGrids false", "UIController.MoveInCallAFriend 2"));
            }
        }

        [Fact]
        public void AudienceVote()
        {
            using (var s = new Session())
            {
                s.Run("AnswerStep.StartStep", "LifelineStep.StartPublic");
                // The vote is not read during the first frames of the lifeline; it comes within
                // the next four, and P repeats it afterwards.
                Assert.Equal("", s.Run("wait 10"));
                Assert.Equal("Audience vote. A 12%. B 64%. C 12%. D 12%", s.Run("wait 4"));
                Assert.Equal("Audience vote. A 12%. B 64%. C 12%. D 12%", s.Run("wait 10", "P"));
            }
        }

        [Fact]
        public void PrizeLadder()
        {
            using (var s = new Session())
            {
                s.Run("AnswerStep.StartStep", "StageResultStep.StartVictorySingleResult", "AnswerStep.StartStep");
                // After one won question, the ladder opens on question 2 at €200 with €100 kept;
                // its list counts from the bottom, so €200 is 2 of 15 although GameScene stores
                // the steps top down.
                Assert.Equal("Prize ladder. Question 2 of 15. Playing for €200. Guaranteed €100. €200. current. 2 of 15", s.Run("L"));
                // Three steps from €200 pass €300 and €500 to reach €1,000, which is flagged as a
                // safe level by mPalier.
                Assert.Equal("€1,000. safe level. 5 of 15", s.Run("DownArrow", "DownArrow", "DownArrow").Split('\n').Last());
                // L toggles: pressed while the ladder is open, it closes it.
                s.Run("L");
                Assert.False(ScreenStack.IsOpen(LadderScreen.Instance));
                // When the game shows its pyramid, the ladder is not read during the first frames,
                // and the next fifteen bring the same readout as L.
                Assert.Equal("", s.Run("UIController.ShowPyramid", "wait 20"));
                Assert.Equal("Prize ladder. Question 2 of 15. Playing for €200. Guaranteed €100. €200. current. 2 of 15", s.Run("wait 15"));
                s.Run("UIController.HidePyramid");
                Assert.False(ScreenStack.IsOpen(LadderScreen.Instance));
            }
        }

        [Fact]
        public void WalkAwayConfirm()
        {
            using (var s = new Session())
            {
                s.Run("AnswerStep.StartStep");
                Assert.Equal("Confirm. No. 1 of 2", s.Run("UIController.ShowPopup"));
                Assert.Equal("Yes. 2 of 2", s.Run("UIController.MoveInPopup 1"));
                // Home and End in the popup set the game's mInYes flag, false on No and true on
                // Yes.
                Assert.Equal("No. 1 of 2", s.Run("Home"));
                Assert.False(Controller.mInYes);
                s.Run("End");
                Assert.True(Controller.mInYes);
                // Resetting the game's popup highlight closes the mod's confirm screen.
                s.Run("UIController.ResetHighlightPopup");
                Assert.False(ScreenStack.IsOpen(ConfirmScreen.Instance));
            }
        }

        [Fact]
        public void Pause()
        {
            using (var s = new Session())
            {
                // The pause popup works like the walk-away one, with mPauseInYes as its flag, and
                // ending the pause says Resumed and closes the screen.
                Assert.Equal("Paused. Resume. 1 of 2", s.Run("UIController.ActivatePause"));
                Assert.Equal("Leave game. 2 of 2", s.Run("UIController.MoveInPause 1"));
                Assert.Equal("Resume. 1 of 2", s.Run("Home"));
                Assert.False(Controller.mPauseInYes);
                Assert.Equal("Resumed", s.Run("UIController.DeactivatePause"));
                Assert.False(ScreenStack.IsOpen(PauseScreen.Instance));
            }
        }

        [Fact]
        public void Results()
        {
            using (var s = new Session())
            {
                // Nothing was moved, so the locked answer is A, Berlin, and the result read is the
                // one the game's result step reports, here a win keeping €100.
                s.Run("AnswerStep.StartStep", "AnswerStep.AnswerSelectionButton");
                Assert.Equal("Correct. A. Berlin. Guaranteed €100", s.Run("StageResultStep.StartVictorySingleResult"));
                // The defeat names the right answer of question 2, C, Mars, and mentions no
                // guarantee, since no safe level has been passed.
                s.Run("AnswerStep.StartStep", "AnswerStep.AnswerSelectionButton");
                Assert.Equal("Wrong. The correct answer was C. Mars", s.Run("StageResultStep.StartDefeatResult"));
                s.Run("AnswerStep.StartStep");
                // Walking away at question 3 keeps the €200 of question 2, and the final victory
                // reports question 3's €300.
                Assert.Equal("You walked away. Guaranteed €200", s.Run("WalkAwayStep.StartStep"));
                Assert.Equal("Correct. You have won €300", s.Run("StageResultStep.StartFinalVictoryResult"));
                // A wrong answer on question 7 keeps the safe level of question 5, not question 6's prize.
                s.Run("AnswerStep.StartStep", "AnswerStep.StartStep", "AnswerStep.StartStep", "AnswerStep.StartStep");
                Assert.Equal("Wrong. The correct answer was B. Paris. Guaranteed €1,000", s.Run("StageResultStep.StartDefeatResult"));
                // After a defeat, no question counts as in progress.
                Assert.False(GameState.QuestionInProgress);
            }
        }

        [Fact]
        public void Online()
        {
            using (var s = new Session())
            {
                // The lobby counts the four players GameScene adds and names the lobby's nickname
                // as the player.
                Assert.Equal("Lobby. Waiting for players. Players 4/8. Playing as Nora", s.Run("OnlineGameplay.Join", "UIController.OnlineShowLobby"));
                Assert.Equal("5 players in the lobby", s.Run("UIController.OnlineUpdateLobbyPlayerCountText 5"));
                // O rereads the lobby status with the player count and the countdown clock.
                Assert.Equal("Players 5/8. 00:30", s.Run("O"));
                // 400 frames of 0.05 seconds take 20 seconds off the lobby's 00:30, and the last
                // thing read is the 10 second mark.
                Assert.Equal("10 seconds left", s.Run("wait 400").Split('\n').Last());
                // The intro countdown reads the count and closes the lobby screen.
                Assert.Equal("Starting in 3. Match starting", s.Run("UIController.OnlineUpdateIntroCountDownText 3"));
                Assert.False(ScreenStack.IsOpen(OnlineLobbyScreen.Instance));

                // DownArrow picks B, Paris, before the game's AnswerSelectionButton sends it.
                s.Run("AnswerOnline.StartStep", "DownArrow", "AnswerOnline.AnswerSelectionButton");
                Assert.Equal("Correct. B. Paris", s.Run("StageResultOnline.SetRightAnswer"));
                Assert.Equal("Wrong. The correct answer was B. Paris", s.Run("StageResultOnline.SetWrongAnswer"));
                Assert.Equal("Sudden death. The clock gets shorter with every question", s.Run("UIController.OnlineShowSuddenDeathMessage"));
                Assert.Equal("1 eliminated. 3 still playing", s.Run("UIController.OnlineUpdatePlayerLostText 1"));
                Assert.Equal("Disconnected from the match", s.Run("UIController.OnlineShowDisconnectedMessage"));
                // U reads the player's status: Nora's 3000 is second to Kai's 4500 among the four
                // players, followed by the elimination count and the sudden-death note heard
                // earlier.
                Assert.Equal("Rank 2 of 4. Score 3000. 1 eliminated. 3 still playing. Sudden death", s.Run("U"));
                // Each row shows the question reached as mReachedPyramidIndex plus one, so Nora's
                // 4 reads Question 5 and Kai's 6 reads Question 7; the list opens on the local
                // player.
                Assert.Equal("Standings. Rank 2 of 4. Score 3000. 1 eliminated. 3 still playing. Sudden death. 2. Nora: 3000. Question 5. you. 2 of 4",
                    s.Run("UIController.OnlineShowScore"));
                Assert.Equal("1. Kai: 4500. Question 7. 1 of 4", s.Run("UIController.OnlineMoveSelectedPlayer -1"));
                // After the game hides its score panel, S opens the standings on its own, and S
                // again closes them.
                s.Run("UIController.OnlineHideScore", "S");
                Assert.True(ScreenStack.IsOpen(OnlineStandingsScreen.Instance));
                s.Run("S");
                Assert.False(ScreenStack.IsOpen(OnlineStandingsScreen.Instance));

                Assert.Equal("You are now watching the rest of the match. You are out. Rank 2 of 4. Score 3000. 1 eliminated. 3 still playing. Sudden death",
                    s.Run("UIController.OnlineShowSpectateLegend"));
                Assert.Equal("The correct answer was B. Paris", s.Run("StageResultOnline.SetSpectatorAnswer"));
                // EndMatch true reads the final standings as a win.
                Assert.Equal("Final standings. You won. Rank 2 of 4. Score 3000. 1 eliminated. 3 still playing. Sudden death", s.Run("OnlineGameplay.EndMatch true"));
                // The message follows OnlineChecker's fail state, which is NO_INTERNET in this
                // scene.
                Assert.Equal("Online play is not available. No internet connection", s.Run("MenuOnlineNotAvailable.StartStep"));
            }
        }

        [Fact]
        public void SceneChange()
        {
            using (var s = new Session())
            {
                // Several screens are opened, the load screen last, so the scene change has more
                // than one to clear.
                s.Run("MainMenu.StartStep", "AnswerStep.StartStep", "LoadScreen.DisplayLoadScreen 0", "wait 50");
                // The scene change leaves only the load screen, which reads its prompt again with
                // its tip, and drops the question state.
                Assert.Equal("Press any key to continue. Tip: the 50:50 takes away two wrong answers", s.Run("scene Game"));
                Assert.Same(LoadScreenReader.Instance, ScreenStack.Top);
                Assert.Equal(1, ScreenStack.Depth);
                Assert.False(QuestionScreen.Instance.IsActive);
                Assert.Equal("", GameState.QuestionText);
            }
        }

        [Fact]
        public void Settings()
        {
            using (var s = new Session())
            {
                // With ShowOverlay on, the mod draws a label, and the host writes that label to
                // the output with a GUI prefix whenever it changes.
                s.Run("MainMenu.StartStep", "prefs ShowOverlay true");
                Assert.Contains("GUI: Access: Main menu", s.Output.ToString());
                // AnnouncePosition off drops the place in the list, 1 of 7, from the readout.
                Assert.Equal("Main menu. Play", s.Run("prefs AnnouncePosition false", "wait 10", "F1"));
                s.Run("prefs VerboseLogging true", "wait 10", "F1");
                // VerboseLogging makes the spoken line appear in the log too, through
                // MelonLogger.Msg, which here prefixes INFO.
                Assert.Contains("INFO: SPEAK: Main menu. Play", s.Output.ToString());
                // The prefs command finds the entry by its bare name, converts the text to the
                // entry's type and saves the file at once.
                s.Run("prefs Language German");
                // Stop saves every preference before the mod shuts down, so each name checked
                // below must appear in the file.
                s.Stop();
                string file = File.ReadAllText(MelonPreferences.FilePath);
                foreach (string name in new[] { "Typeahead", "TypeaheadMinItems", "AnnouncePosition", "WrapNavigation", "AnnounceAnswerLetters",
                    "AutoReadAnswers", "AutoReadAudience", "AnnounceTimer", "AnnounceLoadingTips", "LinearGrids", "VerboseLogging",
                    "ShowOverlay", "ShowConsole", "Language" })
                    Assert.Contains(name + " = ", file);
                Assert.Contains("Language = \"German\"", file);
            }
            // A second session that keeps the file starts with the saved German, so even the ready
            // message is in German.
            using (var s = new Session(keepPreferences: true))
                Assert.Equal("Millionär Barrierefreiheit bereit. F6 für die Tastenliste", s.Spoken[0]);
        }

        [Fact]
        public void Shutdown()
        {
            // There is no using block here, because the test stops the session itself and then
            // checks what shutdown left behind.
            var s = new Session();
            // Opening the two choice pages twice with verbose logging gives repeated debug lines
            // at shutdown, and the log folds a repeat into one line with its count.
            s.Run("prefs VerboseLogging true", "SimpleChoice.StartStep", "SimpleOption.StartStep", "SimpleChoice.StartStep", "SimpleOption.StartStep");
            Assert.True(TolkHelper.IsActive);
            s.Stop();
            Assert.False(AccessRouter.Enabled);
            Assert.Equal(0, ScreenStack.Depth);
            Assert.False(MainMenuScreen.Instance.IsActive);
            // No Harmony patch owned by the mod's ID may remain.
            Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Contains("com.norvario.vimillionaire"));
            Assert.Contains("(repeated 1 more times) dbg:Closing Game Mode; its game object is gone.", s.Output.ToString());
            Assert.False(TolkHelper.IsActive);
        }
    }
}
