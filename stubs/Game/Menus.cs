// Stand-in for the game's own menu classes (assembly Assembly-CSharp). It is not the game: each class
// holds only the members whose names the mod reads or hooks, and each hooked method does, in a line
// or two, what the game would do that the mod then reads. Methods the mod does not name stand for
// the game reacting to the player's own input.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps the menu steps' cursors and highlights in plain fields, with Ui as the shared arithmetic:
/// Step wraps an index both ways, so Step(0, -1, 3) is ((-1 % 3) + 3) % 3 = 2, and a count of zero
/// gives 0. StepShown skips entries whose text object is inactive, and after one full lap with none
/// shown it ends back where it began. Light enables the glow at one index and disables the rest, so
/// an index of -1 puts them all out. Each StartStep goes through MenuGameplay.Show. When a
/// MenuGameplay is found, Show deactivates the step it held before and records the new one, and in
/// every case it then activates the new step.
/// </summary>
internal static class Ui
{
    public static Text Text(string value) => new Text { text = value };

    public static Graphic Glow() => new Graphic { enabled = false };

    /// <summary>Lights the glow of one entry and puts out the others.</summary>
    public static void Light<T>(IList<T> items, Func<T, Graphic> glow, int index)
    {
        for (int i = 0; i < items.Count; i++) glow(items[i]).enabled = i == index;
    }

    public static int Step(int index, int direction, int count) =>
        count == 0 ? 0 : ((index + direction) % count + count) % count;

    /// <summary>Steps past the entries whose text is not shown.</summary>
    public static int StepShown<T>(IList<T> items, Func<T, Text> text, int index, int direction)
    {
        for (int tries = 0; tries < items.Count; tries++)
        {
            index = Step(index, direction, items.Count);
            if (text(items[index]).gameObject.activeSelf) break;
        }
        return index;
    }
}

/// <summary>Owns the menu flow: the step it shows is its current one, and only that one is active.</summary>
public class MenuGameplay : MonoBehaviour
{
    public GameStep mCurrent;

    public static void Show(GameStep step)
    {
        var owner = (MenuGameplay)FindObjectOfType(typeof(MenuGameplay));
        if (owner != null)
        {
            if (owner.mCurrent != null && owner.mCurrent != step) owner.mCurrent.gameObject.SetActive(false);
            owner.mCurrent = step;
        }
        step.gameObject.SetActive(true);
    }
}

/// <summary>A step of the game's flow; it waits inactive until it is started.</summary>
public class GameStep : MonoBehaviour
{
    public GameStep()
    {
        gameObject.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void StartStep() => MenuGameplay.Show(this);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void FinishStep() => gameObject.SetActive(false);
}

public enum MenuValue { PLAY, ONLINE, LEADERBOARD, SHOP, OPTIONS, CREDITS, DLC, QUIT }

public class MainMenuContainer
{
    public MenuValue mValue;
    public Text mtxt;
}

public class MainMenu : GameStep
{
    public List<MainMenuContainer> mMainMenuContainers = new List<MainMenuContainer>();
    public int mMainMenuContainerLenght;
    public int mFirstHighlighted;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartStep()
    {
        base.StartStep();
        mMainMenuContainerLenght = mMainMenuContainers.Count;
        mFirstHighlighted = 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveInMenu(int direction) => mFirstHighlighted = Ui.Step(mFirstHighlighted, direction, mMainMenuContainerLenght);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HighlightSelected() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HideDLCButton()
    {
        foreach (var container in mMainMenuContainers)
            if (container.mValue == MenuValue.DLC) container.mtxt.gameObject.SetActive(false);
    }
}

public enum ChoiceValue { TIMER, NO_TIMER, SOLO, DUO }

public enum SelectionMode { GAME_MODE, PLAYERS }

public class GameplayChoice
{
    public Text mText;
    public ChoiceValue mDataValue;
    public Graphic mOrange = Ui.Glow();
}

/// <summary>The game's short choice lists; the lit orange marker follows the selection.</summary>
public abstract class ChoiceStep : GameStep
{
    public List<GameplayChoice> mGameplayChoices = new List<GameplayChoice>();
    public int mCurrentSelected;
    public SelectionMode mSelectionMode;

    protected void Begin()
    {
        base.StartStep();
        mCurrentSelected = 0;
    }

    protected void Move(int direction)
    {
        mCurrentSelected = Ui.Step(mCurrentSelected, direction, mGameplayChoices.Count);
        Update();
    }

    public void Update() => Ui.Light(mGameplayChoices, c => c.mOrange, mCurrentSelected);
}

public class SimpleChoice : ChoiceStep
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartStep() => Begin();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveInMenuSimple(int direction) => Move(direction);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HighlightSelected() { }
}

public class SimpleOption : ChoiceStep
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartStep() => Begin();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveInMenuSimple(int direction) => Move(direction);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HighlightSelected() { }
}

public class MenuCredit : GameStep
{
    public Text mCredit = Ui.Text("");
    internal string credits = "";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartStep()
    {
        base.StartStep();
        mCredit.text = "";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PopulateCredits() => mCredit.text = credits;
}

public enum Country { ENGLISH, GERMAN, FRENCH, SPANISH, ITALIAN }

public class CountryEntry
{
    public Text mTxt;
    public Country mCountry;
    public Graphic mOrange = Ui.Glow();
}

public class LanguageStep : GameStep
{
    public List<CountryEntry> mCountries = new List<CountryEntry>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartStep() => base.StartStep();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowHideOrange(int index) => Ui.Light(mCountries, c => c.mOrange, index);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void FinishStep() => base.FinishStep();
}

public enum OptionMenu { AUDIO, VIDEO, LANGUAGE }

public class MenuOption : MonoBehaviour
{
    public OptionMenu mCurrentMenu;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CurrentInit() { }

    /// <summary>The player picks a category; the game then initialises its page.</summary>
    public void CurrentInit(int menu)
    {
        mCurrentMenu = (OptionMenu)menu;
        CurrentInit();
    }
}

public enum OptionValue { MUSIC, SOUND_EFFECTS, VOICES, RESOLUTION, QUALITY, DISPLAY, SUBTITLES, COUNTRY }

public class OptionRow
{
    public OptionValue mDataValue;
    public Slider mSlider;
    internal string[] choices;
    internal Text value;
    internal int chosen;
}

/// <summary>One page of the options menu; a row holds a slider or steps through its choices.</summary>
public abstract class OptionPage : MonoBehaviour
{
    public int mCurrentSelected;

    protected abstract List<OptionRow> Rows { get; }

    protected void Move(int direction) => mCurrentSelected = Ui.Step(mCurrentSelected, direction, Rows.Count);

    protected void Change(int direction)
    {
        OptionRow row = Rows[mCurrentSelected];
        if (row.mSlider != null)
        {
            float step = (row.mSlider.maxValue - row.mSlider.minValue) / 10f;
            row.mSlider.value = Math.Clamp(row.mSlider.value + step * direction, row.mSlider.minValue, row.mSlider.maxValue);
            return;
        }
        row.chosen = Ui.Step(row.chosen, direction, row.choices.Length);
        row.value.text = row.choices[row.chosen];
    }
}

public class OptionAudio : OptionPage
{
    public List<OptionRow> mAudioChoices = new List<OptionRow>();
    protected override List<OptionRow> Rows => mAudioChoices;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveInMenuSimple(int direction) => Move(direction);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddRemove(int direction) => Change(direction);

    public void HighlightSelected() { }
}

public class OptionVideo : OptionPage
{
    public List<OptionRow> mVideoChoice = new List<OptionRow>();
    public Text mResolutionTxt = Ui.Text("");
    public Text mQualityTxt = Ui.Text("");
    public Text mFullScreen = Ui.Text("");
    protected override List<OptionRow> Rows => mVideoChoice;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveInMenuSimple(int direction) => Move(direction);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateValue(int direction) => Change(direction);

    public void HighlightSelected() { }
}

public class OptionLanguage : OptionPage
{
    public List<OptionRow> mLanguageChoice = new List<OptionRow>();
    public Text mSubtitle = Ui.Text("");
    public Text mCountryTxt = Ui.Text("");
    protected override List<OptionRow> Rows => mLanguageChoice;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveInMenuSimple(int direction) => Move(direction);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateValue(int direction) => Change(direction);

    public void HighlightSelected() { }
}

public class LeaderBoardScore
{
    public string Pseudo;
    public int Position;
    public int Score;
}

public class LeaderboardCard
{
    public Text Name;
    public Text Rank;
    public Text Score;
    public LeaderBoardScore mLeaderBoardScore;
}

/// <summary>Shows the leaderboard ten places a page; the server's answer arrives as Succeded or FailToLoad.</summary>
public class MenuLeaderboard : GameStep
{
    private const int PageSize = 10;

    public List<LeaderboardCard> mAllPlayer = new List<LeaderboardCard>();
    public int mCurrentHighlight = -1;
    public int mCurrentRank;
    public bool mFailtoLoad;
    public bool mLoading;
    public int mFirstNumber;
    public int mLastNumber;
    internal List<LeaderBoardScore> table = new List<LeaderBoardScore>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartStep()
    {
        base.StartStep();
        mAllPlayer.Clear();
        mLoading = true;
        mFailtoLoad = false;
        mCurrentHighlight = -1;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Succeded()
    {
        mLoading = false;
        ShowPage(0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FailToLoad()
    {
        mLoading = false;
        mFailtoLoad = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetNewPage(int page) => ShowPage(page);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveUp() => mCurrentHighlight = Math.Max(0, mCurrentHighlight - 1);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveDown() => mCurrentHighlight = Math.Min(mAllPlayer.Count - 1, mCurrentHighlight + 1);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetToPlayerPosition()
    {
        SetNewPage((mCurrentRank - 1) / PageSize);
        mCurrentHighlight = (mCurrentRank - 1) % PageSize;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void FinishStep() => base.FinishStep();

    private void ShowPage(int page)
    {
        mAllPlayer.Clear();
        for (int i = page * PageSize; i < table.Count && i < (page + 1) * PageSize; i++)
        {
            LeaderBoardScore score = table[i];
            mAllPlayer.Add(new LeaderboardCard
            {
                Name = Ui.Text(score.Pseudo),
                Rank = Ui.Text(score.Position.ToString()),
                Score = Ui.Text(score.Score.ToString()),
                mLeaderBoardScore = score
            });
        }
        mFirstNumber = page * PageSize + 1;
        mLastNumber = page * PageSize + mAllPlayer.Count;
        mCurrentHighlight = 0;
    }
}

public class PlayerInfo
{
    public Text mNeurons = Ui.Text("");
    public int mCurrentNeurons;

    internal bool Pay(int price)
    {
        if (price > mCurrentNeurons) return false;
        mCurrentNeurons -= price;
        mNeurons.text = mCurrentNeurons.ToString();
        return true;
    }
}

public class PriceInfo
{
    public Text mPriceAmount = Ui.Text("");
}

public class PopupAnswer
{
    public Text mText;
    public Graphic mHighlight = Ui.Glow();
}

public class ShopChoice
{
    public Text mText;
    public List<Graphic> mBoughtImages = new List<Graphic>();
    internal int price;
}

public class MenuShop : GameStep
{
    public List<ShopChoice> mShopChoices = new List<ShopChoice>();
    public int mCurrentSelected;
    public PriceInfo mShopInfos = new PriceInfo();
    public List<PopupAnswer> mShopPopupAnswer = new List<PopupAnswer>();
    public bool mToBuy;
    public PlayerInfo mPlayerInfo = new PlayerInfo();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartStep()
    {
        base.StartStep();
        mCurrentSelected = 0;
        mShopInfos.mPriceAmount.text = mShopChoices[0].price.ToString();
        foreach (var answer in mShopPopupAnswer) answer.mText.gameObject.SetActive(false);
    }

    /// <summary>The player moves along the packs.</summary>
    public void MoveInMenu(int direction)
    {
        mCurrentSelected = Ui.Step(mCurrentSelected, direction, mShopChoices.Count);
        HighlightSelected();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HighlightSelected() => mShopInfos.mPriceAmount.text = mShopChoices[mCurrentSelected].price.ToString();

    /// <summary>Shows the buy popup, its highlight on Buy when mToBuy is set.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HighlightBuy()
    {
        foreach (var answer in mShopPopupAnswer) answer.mText.gameObject.SetActive(true);
        Ui.Light(mShopPopupAnswer, a => a.mHighlight, mToBuy ? 1 : 0);
    }

    /// <summary>The player moves between the popup's answers: right to Buy, left to Cancel.</summary>
    public void MoveInPopup(int direction)
    {
        mToBuy = direction > 0;
        HighlightBuy();
    }

    /// <summary>The player confirms the popup: Buy pays and marks the pack, either answer closes it.</summary>
    public void ConfirmBuy()
    {
        ShopChoice choice = mShopChoices[mCurrentSelected];
        if (mToBuy && !choice.mBoughtImages[0].enabled && mPlayerInfo.Pay(choice.price)) choice.mBoughtImages[0].enabled = true;
        mToBuy = false;
        foreach (var answer in mShopPopupAnswer) answer.mText.gameObject.SetActive(false);
        HighlightSelected();
    }
}

public class SimplePackHandler : MonoBehaviour
{
    public Text mText;
    public bool mBought;
    public bool mSelected;
    internal int price;
    internal PlayerInfo wallet;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Activate() => mSelected = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeActivate() => mSelected = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Buy() => mBought = wallet.Pay(price) || mBought;
}

public class PackSelection : GameStep
{
    public List<SimplePackHandler> mAllPacks = new List<SimplePackHandler>();
    public int mCurrentIndex;
    public int mMinToSelect;
    public Text mContinueText = Ui.Text("Continue");
    public PriceInfo mPriceInfo = new PriceInfo();
    public List<PopupAnswer> mPopupAnswer = new List<PopupAnswer>();
    public bool mToBuy;
    public PlayerInfo mPlayerInfo = new PlayerInfo();

    /// <summary>How many packs are chosen.</summary>
    public int mSelected => mAllPacks.FindAll(p => p.mSelected).Count;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartStep()
    {
        base.StartStep();
        mCurrentIndex = 0;
        ShowPrice();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveInMenuPack(int direction)
    {
        mCurrentIndex = Ui.Step(mCurrentIndex, direction, mAllPacks.Count);
        HighlightSelected();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HighlightSelected() => ShowPrice();

    private void ShowPrice()
    {
        // An index outside the packs is the Continue button, which shows no price.
        SimplePackHandler pack = mCurrentIndex >= 0 && mCurrentIndex < mAllPacks.Count ? mAllPacks[mCurrentIndex] : null;
        mPriceInfo.mPriceAmount.text = pack == null || pack.mBought ? "" : pack.price.ToString();
    }

    /// <summary>Space on a pack: an owned one is chosen or dropped, one not owned opens the buy popup.</summary>
    public void SelectUnselect()
    {
        SimplePackHandler pack = mAllPacks[mCurrentIndex];
        if (!pack.mBought)
        {
            mToBuy = false;
            HighlightBuy();
        }
        else if (pack.mSelected) pack.DeActivate();
        else pack.Activate();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HighlightBuy() => Ui.Light(mPopupAnswer, a => a.mHighlight, mToBuy ? 1 : 0);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetHighlightBuy() => Ui.Light(mPopupAnswer, a => a.mHighlight, -1);

    /// <summary>The player moves between the popup's answers: right to Buy, left to Cancel.</summary>
    public void MoveInPopup(int direction)
    {
        mToBuy = direction > 0;
        HighlightBuy();
    }

    /// <summary>The player confirms the popup: Buy buys the pack, either answer closes it.</summary>
    public void ConfirmBuy()
    {
        if (mToBuy) mAllPacks[mCurrentIndex].Buy();
        mToBuy = false;
        ResetHighlightBuy();
        HighlightSelected();
    }
}

/// <summary>The interstitial between screens: a tip while loading, then the prompt to go on.</summary>
public class LoadScreen : MonoBehaviour
{
    private const float LoadingSeconds = 2f;

    public static LoadScreen sInstance;

    public GameObject panelTips = new GameObject("panelTips");
    public GameObject panelContinue = new GameObject("panelContinue");
    public GameObject mLoadAnim = new GameObject("mLoadAnim");
    public Text mTipsText = Ui.Text("");
    public bool mCanNext;
    internal string[] tips = new string[0];
    private float loadingLeft;

    public LoadScreen()
    {
        HideLoadScreen();
    }

    public void DisplayLoadScreen() => DisplayLoadScreen(0);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DisplayLoadScreen(int tip)
    {
        panelTips.SetActive(true);
        mLoadAnim.SetActive(true);
        mTipsText.text = tips.Length > 0 ? tips[Ui.Step(tip, 0, tips.Length)] : "";
        mCanNext = false;
        loadingLeft = LoadingSeconds;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HideLoadScreen()
    {
        panelTips.SetActive(false);
        panelContinue.SetActive(false);
        mLoadAnim.SetActive(false);
        mCanNext = false;
        loadingLeft = 0f;
    }

    public void Update()
    {
        if (loadingLeft <= 0f) return;
        loadingLeft -= Time.deltaTime;
        if (loadingLeft > 0f) return;
        mCanNext = true;
        mLoadAnim.SetActive(false);
        panelContinue.SetActive(true);
    }
}

public class CandidateInfo
{
    internal string name;
    internal int age;
    internal string job;
    internal string hobby;
}

public class CandidateWrapper
{
    public CandidateInfo mCandidateInfo;
}

public class CandidateSlot
{
    public CandidateWrapper mCandidate;
}

public class MenuDatas
{
    public string GetCandidateTranslation(CandidateInfo info) => info.name;
}

public class CandidateInfoContainer
{
    public Text mName = Ui.Text("");
    public Text mAge = Ui.Text("");
    public Text mJob = Ui.Text("");
    public Text mHobby = Ui.Text("");
}

public class CandidateSelect : GameStep
{
    public CandidateInfoContainer mCandidateInfoContainer = new CandidateInfoContainer();
    public int mCurrentSelected;
    public List<CandidateSlot> mCandidateShow = new List<CandidateSlot>();
    public MenuDatas mMenuDatas = new MenuDatas();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartStep()
    {
        base.StartStep();
        Fill(0);
    }

    /// <summary>The card shows the candidate at this place in the strip.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateInfo(int index) => Fill(index);

    private void Fill(int index)
    {
        mCurrentSelected = Ui.Step(index, 0, mCandidateShow.Count);
        CandidateInfo info = mCandidateShow[mCurrentSelected].mCandidate.mCandidateInfo;
        mCandidateInfoContainer.mName.text = mMenuDatas.GetCandidateTranslation(info);
        mCandidateInfoContainer.mAge.text = info.age.ToString();
        mCandidateInfoContainer.mJob.text = info.job;
        mCandidateInfoContainer.mHobby.text = info.hobby;
    }
}

public enum FailState { NONE, NO_INTERNET, TIMEOUT, SERVER_ERROR }

public class OnlineChecker : MonoBehaviour
{
    public static OnlineChecker sInstance;

    public FailState mFailState;
}

public class MenuOnlineNotAvailable : GameStep
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartStep() => base.StartStep();
}
