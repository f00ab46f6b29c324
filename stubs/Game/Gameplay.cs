// Stand-in for the game's quiz classes (assembly Assembly-CSharp): the controller of the question
// screen and the steps around it. It is not the game: it keeps only what the mod reads, hooks or
// calls, and the questions, ladder and friends the scene gives it. Methods the mod does not name
// stand for the game reacting to the player's own input.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A panel's show or hide animation; forward means showing.</summary>
public class PanelTween
{
    public bool mForward;

    public bool IsRunning() => false;
}

public class AnswerContainer
{
    public Text mAnswer;
    public Graphic mHighlight = Ui.Glow();
}

public enum Lifeline { FIFTY_FIFTY, ASK_THE_AUDIENCE, PHONE_A_FRIEND }

public class LifelineContainer
{
    public Lifeline mValue;
    public bool mUsed;
    public Graphic mHighlight = Ui.Glow();
}

public class PyramidStep
{
    public Text mValue;
    public bool mPalier;
}

public class PublicContainer
{
    public Text percent = Ui.Text("");
}

public class PopupButton
{
    public Text mText;
}

public class FriendContainer
{
    public Text mName;
    public Text mJob;
    public Graphic mHighlight = Ui.Glow();
}

public class Question
{
    internal string text;
    internal string[] answers;
    internal int right;
}

public class UIController : MonoBehaviour
{
    private const float QuestionSeconds = 30f;
    private const float LobbySeconds = 30f;

    public static UIController sInstance;

    public Text mQuestion = Ui.Text("");
    public List<AnswerContainer> mAnswers = new List<AnswerContainer>();
    public int mCurrentAnswerHighlighted = -1;
    public List<LifelineContainer> mLifelines = new List<LifelineContainer>();
    public int mCurrentLifelineHighlighted = -1;
    public List<PyramidStep> mSteps = new List<PyramidStep>();
    public int mPyramidIndex = -1;
    public List<PublicContainer> askPublicContainers = new List<PublicContainer>();
    public Text mAnswerTimerText = Ui.Text("");

    public PanelTween mPopupTween = new PanelTween();
    public bool mInYes;
    public List<PopupButton> mWalkAwayPopupAnswer = new List<PopupButton>();
    public bool mPauseInYes;
    public List<PopupButton> mPausePopupAnswer = new List<PopupButton>();

    public List<FriendContainer> mFriendsContainer = new List<FriendContainer>();
    public int mCallAFriendHighlighted = -1;
    public PanelTween mTweenCallAFriendChoice = new PanelTween();

    public bool mIsOnlineMode;
    public Text mOnlineLobbyPlayerCountText = Ui.Text("");
    public Text mOnlineLobbyTimerText = Ui.Text("");
    public List<OnlineLineScore> mOnlineLineScores = new List<OnlineLineScore>();
    public int mOnlineScoreHighlightPosition = -1;

    internal List<Question> questions = new List<Question>();
    internal OnlineGameplay online;
    private int questionCount;
    private float timeLeft;
    private bool timerRunning;
    private bool lifelineRow;
    private bool pyramidShowing;
    private bool scoreActive;
    private float lobbyTimeLeft;

    internal Question Current => questions[Math.Max(0, questionCount - 1) % questions.Count];

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (timerRunning)
        {
            timeLeft = Math.Max(0f, timeLeft - Time.deltaTime);
            mAnswerTimerText.text = ((int)Math.Ceiling(timeLeft)).ToString();
            timerRunning = timeLeft > 0f;
        }
        if (lobbyTimeLeft > 0f)
        {
            lobbyTimeLeft = Math.Max(0f, lobbyTimeLeft - Time.deltaTime);
            mOnlineLobbyTimerText.text = "00:" + ((int)Math.Ceiling(lobbyTimeLeft)).ToString("00");
        }
        PaintGlows();
    }

    /// <summary>The game redraws the glows of the row in use from its own indexes.</summary>
    private void PaintGlows()
    {
        Ui.Light(mLifelines, l => l.mHighlight, lifelineRow ? mCurrentLifelineHighlighted : -1);
        Ui.Light(mFriendsContainer, f => f.mHighlight, mTweenCallAFriendChoice.mForward ? mCallAFriendHighlighted : -1);
    }

    /// <summary>The next question comes up with all four answers, the first lit and the clock full.</summary>
    internal void NewQuestion()
    {
        questionCount++;
        mPyramidIndex = mSteps.Count - Math.Min(questionCount, mSteps.Count);
        mQuestion.text = Current.text;
        for (int i = 0; i < mAnswers.Count; i++)
        {
            mAnswers[i].mAnswer.text = Current.answers[i];
            mAnswers[i].mAnswer.gameObject.SetActive(true);
        }
        foreach (var tile in askPublicContainers) tile.percent.text = "";
        mCurrentAnswerHighlighted = 0;
        Ui.Light(mAnswers, a => a.mHighlight, 0);
        timeLeft = QuestionSeconds;
        timerRunning = true;
    }

    internal void StopTimer()
    {
        timerRunning = false;
        mAnswerTimerText.gameObject.SetActive(false);
    }

    internal void StartTimer() => mAnswerTimerText.gameObject.SetActive(true);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveInAnswer(int direction)
    {
        mCurrentAnswerHighlighted = Ui.StepShown(mAnswers, a => a.mAnswer, mCurrentAnswerHighlighted, direction);
        Ui.Light(mAnswers, a => a.mHighlight, mCurrentAnswerHighlighted);
    }

    public int GetRightAnswerValue() => Current.right;

    /// <summary>The walk-away popup slides in, its highlight on No.</summary>
    public void ShowPopup()
    {
        mPopupTween.mForward = true;
        mInYes = false;
        HighlightPopup();
    }

    /// <summary>The player moves between the popup's answers: right to Yes, left to No.</summary>
    public void MoveInPopup(int direction)
    {
        mInYes = direction > 0;
        HighlightPopup();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HighlightPopup() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetHighlightPopup() => mPopupTween.mForward = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ActivatePause() => mPauseInYes = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeactivatePause() { }

    /// <summary>The player moves between the pause menu's answers: right to Leave, left to Resume.</summary>
    public void MoveInPause(int direction)
    {
        mPauseInYes = direction > 0;
        HighlightPause();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HighlightPause() { }

    /// <summary>The player moves up from the answers to the lifeline row, its first unused one lit.</summary>
    public void ShowLifelineHighlight()
    {
        lifelineRow = true;
        mCurrentLifelineHighlighted = Math.Max(0, mLifelines.FindIndex(l => !l.mUsed));
    }

    /// <summary>The player moves along the lifeline row.</summary>
    public void MoveInLifelines(int direction) =>
        mCurrentLifelineHighlighted = Ui.Step(mCurrentLifelineHighlighted, direction, mLifelines.Count);

    public void HideLifelineHighlight() => lifelineRow = false;

    public void ShowPyramid() => pyramidShowing = true;

    public void HidePyramid() => pyramidShowing = false;

    public bool PyramidShowing() => pyramidShowing;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowCallAFriendChoice()
    {
        mTweenCallAFriendChoice.mForward = true;
        CallAFriendFirstHighlighted();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CallAFriendFirstHighlighted()
    {
        mCallAFriendHighlighted = mFriendsContainer.FindIndex(f => f.mName.gameObject.activeSelf);
        PaintGlows();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MoveInCallAFriend(int direction)
    {
        mCallAFriendHighlighted = Ui.StepShown(mFriendsContainer, f => f.mName, mCallAFriendHighlighted, direction);
        PaintGlows();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HideCallAFriendChoice()
    {
        mTweenCallAFriendChoice.mForward = false;
        mCallAFriendHighlighted = -1;
        PaintGlows();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void QuickHideCallAFriendChoice() => HideCallAFriendChoice();

    internal void UseLifeline(Lifeline lifeline)
    {
        mLifelines.Find(l => l.mValue == lifeline).mUsed = true;
        lifelineRow = false;
    }

    /// <summary>The lobby gathers players until its clock runs out.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnlineShowLobby()
    {
        mOnlineLobbyPlayerCountText.text = online.mOnlineLobby.mOnlinePlayers.Count + "/8";
        lobbyTimeLeft = LobbySeconds;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnlineHideLobby() => lobbyTimeLeft = 0f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnlineUpdateLobbyPlayerCountText(int count) => mOnlineLobbyPlayerCountText.text = count + "/8";

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnlineUpdateIntroCountDownText(int seconds)
    {
        lobbyTimeLeft = 0f;
        online.mGameState = OnlineState.INTRO;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnlineShowSuddenDeathMessage() => online.mSuddenDeath = true;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnlineUpdatePlayerLostText(int lost) => online.mPlayerCount = online.mOnlineLobby.mOnlinePlayers.Count - lost;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnlineShowDisconnectedMessage() { }

    /// <summary>Shown once the local player is out and watches the rest of the match.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnlineShowSpectateLegend() => online.LoseLocal();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnlineShowScore()
    {
        scoreActive = true;
        OnlineUpdatePlayerScoreTable();
        mOnlineScoreHighlightPosition = 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnlineHideScore() => scoreActive = false;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnlineUpdatePlayerScoreTable() => mOnlineLineScores = online.LineScores();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnlineMoveSelectedPlayer(int direction) =>
        mOnlineScoreHighlightPosition = Math.Clamp(mOnlineScoreHighlightPosition + direction, 0, mOnlineLineScores.Count - 1);

    public bool OnlineScoreActive() => scoreActive;
}

/// <summary>The answer phase: the question comes up, and the player's pick is locked in.</summary>
public class AnswerStep : GameStep
{
    public bool mAnswerSelected;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartStep()
    {
        base.StartStep();
        mAnswerSelected = false;
        UIController.sInstance.StartTimer();
        UIController.sInstance.NewQuestion();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AnswerSelectionButton()
    {
        mAnswerSelected = true;
        UIController.sInstance.StopTimer();
    }
}

/// <summary>The answer phase of an online match.</summary>
public class AnswerOnline : GameStep
{
    public bool mAnswerSelected;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartStep()
    {
        base.StartStep();
        mAnswerSelected = false;
        UIController.sInstance.online.mGameState = OnlineState.QUESTION;
        UIController.sInstance.StartTimer();
        UIController.sInstance.NewQuestion();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AnswerSelectionButton()
    {
        mAnswerSelected = true;
        UIController.sInstance.StopTimer();
    }
}

public enum SureLevel { certain, moyen, passur }

public class LifelineStep : GameStep
{
    public int mCallAFriendValue = -1;
    public SureLevel mSurLevel;

    /// <summary>Two wrong answers leave the board.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartFiftyFifty()
    {
        UIController controller = UIController.sInstance;
        controller.UseLifeline(Lifeline.FIFTY_FIFTY);
        int hidden = 0;
        for (int i = controller.mAnswers.Count - 1; i >= 0 && hidden < 2; i--)
        {
            if (i == controller.GetRightAnswerValue()) continue;
            controller.mAnswers[i].mAnswer.gameObject.SetActive(false);
            hidden++;
        }
    }

    /// <summary>The audience votes, most of it for the right answer.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartPublic()
    {
        UIController controller = UIController.sInstance;
        controller.UseLifeline(Lifeline.ASK_THE_AUDIENCE);
        int right = controller.GetRightAnswerValue();
        for (int i = 0; i < controller.askPublicContainers.Count; i++)
            controller.askPublicContainers[i].percent.text = (i == right ? 64 : 12) + "%";
    }

    /// <summary>The friend on the line gives the right answer and is sure of it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CallAFriendAnswer()
    {
        UIController.sInstance.UseLifeline(Lifeline.PHONE_A_FRIEND);
        mCallAFriendValue = UIController.sInstance.GetRightAnswerValue();
        mSurLevel = SureLevel.certain;
    }
}

public class StageResultStep : GameStep
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartDefeatResult() => UIController.sInstance.StopTimer();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartVictorySingleResult() => UIController.sInstance.StopTimer();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartFinalVictoryResult() => UIController.sInstance.StopTimer();
}

public class WalkAwayStep : GameStep
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void StartStep()
    {
        base.StartStep();
        UIController.sInstance.StopTimer();
        UIController.sInstance.ResetHighlightPopup();
    }
}

public class StageResultOnline : GameStep
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetRightAnswer() => UIController.sInstance.StopTimer();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetWrongAnswer() => UIController.sInstance.StopTimer();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSpectatorAnswer() => UIController.sInstance.StopTimer();
}
