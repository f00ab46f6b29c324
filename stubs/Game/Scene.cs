// Stand-in for the game's scene (assembly Assembly-CSharp): one scene holding every object the mod
// reaches, with made-up content for each of its jobs. Building it again destroys the last one.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class GameScene
{
    public static void Build()
    {
        // Destroy drops each object from the live list at once here, so the builders below start
        // from an empty scene; Unity's Object.Destroy only takes effect after the current update
        // loop.
        foreach (var old in Object.FindObjectsOfType(typeof(Object), true)) Object.Destroy(old);
        OnlineGameplay.sInstance = null;

        new MenuGameplay();
        BuildMenus();
        BuildShop();
        BuildGame();
        BuildOnline();
    }

    private static void BuildMenus()
    {
        var menu = new MainMenu();
        string[] labels = { "Play", "Play online", "Leaderboard", "Lifeline shop", "Options", "Credits", "Extra content", "Quit" };
        for (int i = 0; i < labels.Length; i++)
            menu.mMainMenuContainers.Add(new MainMenuContainer { mValue = (MenuValue)i, mtxt = Ui.Text(labels[i]) });

        var choice = new SimpleChoice { mSelectionMode = SelectionMode.GAME_MODE };
        choice.mGameplayChoices.Add(new GameplayChoice { mText = Ui.Text("With countdown"), mDataValue = ChoiceValue.TIMER });
        choice.mGameplayChoices.Add(new GameplayChoice { mText = Ui.Text("Without countdown"), mDataValue = ChoiceValue.NO_TIMER });
        var option = new SimpleOption { mSelectionMode = SelectionMode.PLAYERS };
        option.mGameplayChoices.Add(new GameplayChoice { mText = Ui.Text("One player"), mDataValue = ChoiceValue.SOLO });
        option.mGameplayChoices.Add(new GameplayChoice { mText = Ui.Text("Two players"), mDataValue = ChoiceValue.DUO });

        new MenuCredit
        {
            credits = "<b>Made by</b>\nGame design\nAda Example\n\nProgramming\nBen Example\nMusic\nCleo Example\nThanks for playing"
        };

        var language = new LanguageStep();
        string[] countries = { "English", "Deutsch", "Français", "Español", "Italiano" };
        for (int i = 0; i < countries.Length; i++)
            language.mCountries.Add(new CountryEntry { mTxt = Ui.Text(countries[i]), mCountry = (Country)i });

        new MenuOption();
        var audio = new OptionAudio();
        audio.mAudioChoices.Add(new OptionRow { mDataValue = OptionValue.MUSIC, mSlider = new Slider { value = 0.8f } });
        audio.mAudioChoices.Add(new OptionRow { mDataValue = OptionValue.SOUND_EFFECTS, mSlider = new Slider { value = 0.5f } });
        audio.mAudioChoices.Add(new OptionRow { mDataValue = OptionValue.VOICES, mSlider = new Slider { value = 7f, maxValue = 10f } });
        var video = new OptionVideo();
        video.mVideoChoice.Add(Choices(OptionValue.RESOLUTION, video.mResolutionTxt, "1920 x 1080", "1280 x 720"));
        video.mVideoChoice.Add(Choices(OptionValue.QUALITY, video.mQualityTxt, "High", "Medium", "Low"));
        video.mVideoChoice.Add(Choices(OptionValue.DISPLAY, video.mFullScreen, "Fullscreen", "Windowed"));
        var page = new OptionLanguage();
        page.mLanguageChoice.Add(Choices(OptionValue.SUBTITLES, page.mSubtitle, "On", "Off"));
        page.mLanguageChoice.Add(Choices(OptionValue.COUNTRY, page.mCountryTxt, countries));

        var leaderboard = new MenuLeaderboard { mCurrentRank = 14 };
        string[] names = { "Ada", "Ben", "Cleo", "Dan", "Eva", "Finn", "Gina", "Hugo", "Ida", "Jon", "Kira", "Leo", "Mona", "Nora", "Otto", "Pia", "Quin", "Rosa" };
        for (int i = 0; i < names.Length; i++)
            leaderboard.table.Add(new LeaderBoardScore { Pseudo = names[i], Position = i + 1, Score = 100000 - i * 4000 });

        LoadScreen.sInstance = new LoadScreen
        {
            tips = new[] { "Tip: the 50:50 takes away two wrong answers", "Tip: the audience is often right on the early questions" }
        };

        var candidates = new CandidateSelect();
        Candidate(candidates, "Anna", 34, "Nurse", "Climbing");
        Candidate(candidates, "Ben", 52, "Baker", "Chess");
        Candidate(candidates, "Chloé", 27, "Architect", "Surfing");
        Candidate(candidates, "David", 41, "Teacher", "Gardening");

        OnlineChecker.sInstance = new OnlineChecker { mFailState = FailState.NO_INTERNET };
        new MenuOnlineNotAvailable();
    }

    private static void BuildShop()
    {
        var shop = new MenuShop();
        ShopItem(shop, "Fifty fifty", 200, true);
        ShopItem(shop, "Ask the audience", 300, false);
        ShopItem(shop, "Phone a friend", 500, false);
        ShopItem(shop, "Switch the question", 2000, false);
        shop.mPlayerInfo = Wallet(1200);
        shop.mShopPopupAnswer.Add(new PopupAnswer { mText = Ui.Text("Cancel") });
        shop.mShopPopupAnswer.Add(new PopupAnswer { mText = Ui.Text("Buy") });

        var packs = new PackSelection { mMinToSelect = 3, mPlayerInfo = Wallet(1000) };
        Pack(packs, "General knowledge", 0, true, true);
        Pack(packs, "History", 0, true, true);
        Pack(packs, "Science", 0, true, false);
        Pack(packs, "Cinema", 400, false, false);
        Pack(packs, "Sport", 600, false, false);
        packs.mPopupAnswer.Add(new PopupAnswer { mText = Ui.Text("Cancel") });
        packs.mPopupAnswer.Add(new PopupAnswer { mText = Ui.Text("Buy") });
    }

    private static void BuildGame()
    {
        var controller = UIController.sInstance = new UIController();
        Question(controller, "What is the capital of France?", 1, "Berlin", "Paris", "Madrid", "Rome");
        Question(controller, "Which planet is known as the red planet?", 2, "Venus", "Jupiter", "Mars", "Saturn");
        Question(controller, "How many legs does a spider have?", 1, "Six", "Eight", "Ten", "Twelve");
        for (int i = 0; i < 4; i++)
        {
            controller.mAnswers.Add(new AnswerContainer { mAnswer = Ui.Text("") });
            controller.askPublicContainers.Add(new PublicContainer());
        }
        for (int i = 0; i < 3; i++) controller.mLifelines.Add(new LifelineContainer { mValue = (Lifeline)i });

        // The pyramid is drawn top down: the highest prize first.
        int[] prizes = { 1000000, 500000, 250000, 125000, 64000, 32000, 16000, 8000, 4000, 2000, 1000, 500, 300, 200, 100 };
        foreach (int prize in prizes)
            controller.mSteps.Add(new PyramidStep { mValue = Ui.Text("€" + prize.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)), mPalier = prize == 1000 || prize == 32000 || prize == 1000000 });

        controller.mWalkAwayPopupAnswer.Add(new PopupButton { mText = Ui.Text("No") });
        controller.mWalkAwayPopupAnswer.Add(new PopupButton { mText = Ui.Text("Yes") });
        controller.mPausePopupAnswer.Add(new PopupButton { mText = Ui.Text("Resume") });
        controller.mPausePopupAnswer.Add(new PopupButton { mText = Ui.Text("Leave game") });

        Friend(controller, "Clara", "Doctor", true);
        Friend(controller, "Jonas", "History teacher", true);
        Friend(controller, "Mia", "Pilot", false);
        Friend(controller, "Paul", "Journalist", true);

        new AnswerStep();
        new LifelineStep();
        new StageResultStep();
        new WalkAwayStep();
    }

    private static void BuildOnline()
    {
        var online = UIController.sInstance.online = new OnlineGameplay();
        online.gameObject.SetActive(false);
        online.mOnlineLobby.mNickName = "Nora";
        Player(online, "Nora", 3000, 4, true);
        Player(online, "Kai", 4500, 6, false);
        Player(online, "Lea", 2000, 3, false);
        Player(online, "Max", 1000, 1, false);

        new AnswerOnline();
        new StageResultOnline();
    }

    private static OptionRow Choices(OptionValue value, Text shown, params string[] choices)
    {
        shown.text = choices[0];
        return new OptionRow { mDataValue = value, choices = choices, value = shown };
    }

    private static void Candidate(CandidateSelect step, string name, int age, string job, string hobby)
    {
        var info = new CandidateInfo { name = name, age = age, job = job, hobby = hobby };
        step.mCandidateShow.Add(new CandidateSlot { mCandidate = new CandidateWrapper { mCandidateInfo = info } });
    }

    private static PlayerInfo Wallet(int neurons) => new PlayerInfo { mCurrentNeurons = neurons, mNeurons = Ui.Text(neurons.ToString()) };

    private static void ShopItem(MenuShop shop, string name, int price, bool bought)
    {
        var choice = new ShopChoice { mText = Ui.Text(name), price = price };
        choice.mBoughtImages.Add(new Graphic { enabled = bought });
        shop.mShopChoices.Add(choice);
    }

    private static void Pack(PackSelection packs, string name, int price, bool bought, bool selected)
    {
        packs.mAllPacks.Add(new SimplePackHandler
        {
            mText = Ui.Text(name), price = price, mBought = bought, mSelected = selected, wallet = packs.mPlayerInfo
        });
    }

    private static void Question(UIController controller, string text, int right, params string[] answers)
    {
        controller.questions.Add(new Question { text = text, answers = answers, right = right });
    }

    private static void Friend(UIController controller, string name, string job, bool drawn)
    {
        var friend = new FriendContainer { mName = Ui.Text(name), mJob = Ui.Text(job) };
        friend.mName.gameObject.SetActive(drawn);
        controller.mFriendsContainer.Add(friend);
    }

    private static void Player(OnlineGameplay online, string name, int score, int level, bool local)
    {
        online.mOnlineLobby.mOnlinePlayers[name] = new OnlinePlayer
        {
            mDisplayedName = name, mScore = score, mReachedPyramidIndex = level, mLocalPlayer = local
        };
    }
}
