// Stand-in for the game's online match (assembly Assembly-CSharp). It is not the game and reaches no
// server: the match, its players and their scores are the scene's, and the methods the mod does not
// name stand for what the server would tell the game.
using System.Collections.Generic;
using UnityEngine;

public enum OnlineState { IDLE, LOBBY, INTRO, QUESTION, SCORE, GAME_OVER }

public class OnlinePlayer
{
    public string mDisplayedName;
    public int mScore;
    public bool mLost;
    public bool mLocalPlayer;
    public int mReachedPyramidIndex;
}

public class OnlineLobby
{
    public Dictionary<string, OnlinePlayer> mOnlinePlayers = new Dictionary<string, OnlinePlayer>();
    public string mNickName = "";
}

public class OnlineLineScore
{
    public OnlinePlayer mPlayer;
    public bool mLocalPlayer;
    public UnityEngine.UI.Text mPlayerName;
    public UnityEngine.UI.Text mRank;
    public UnityEngine.UI.Text mScore;
    public UnityEngine.UI.Text mPalier;
}

/// <summary>The running online match; its instance is set only while the player is in one.</summary>
public class OnlineGameplay : MonoBehaviour
{
    public static OnlineGameplay sInstance;

    public OnlineLobby mOnlineLobby = new OnlineLobby();
    public OnlineState mGameState;
    public bool mSuddenDeath;
    public bool mLost;
    public bool mWon;
    public bool mGameFinished;
    public int mCurrentPos;
    public int mCurrentPlayerScore;
    public int mPlayerCount;

    /// <summary>The server takes the player into a match; the lobby shows after.</summary>
    public void Join()
    {
        sInstance = this;
        gameObject.SetActive(true);
        UIController.sInstance.mIsOnlineMode = true;
        mGameState = OnlineState.LOBBY;
        mPlayerCount = mOnlineLobby.mOnlinePlayers.Count;
        Rank();
    }

    internal void LoseLocal()
    {
        mLost = true;
        foreach (var player in mOnlineLobby.mOnlinePlayers.Values)
            if (player.mLocalPlayer) player.mLost = true;
    }

    /// <summary>The server ends the match, won or not.</summary>
    public void EndMatch(bool won)
    {
        mWon = won;
        mGameFinished = true;
        mGameState = OnlineState.GAME_OVER;
    }

    /// <summary>The players best first, as the score table lines show them.</summary>
    internal List<OnlineLineScore> LineScores()
    {
        var lines = new List<OnlineLineScore>();
        foreach (var player in Rank())
        {
            lines.Add(new OnlineLineScore
            {
                mPlayer = player,
                mLocalPlayer = player.mLocalPlayer,
                mPlayerName = new UnityEngine.UI.Text { text = player.mDisplayedName },
                mRank = new UnityEngine.UI.Text { text = (lines.Count + 1) + "." },
                mScore = new UnityEngine.UI.Text { text = player.mScore.ToString() },
                mPalier = new UnityEngine.UI.Text { text = (player.mReachedPyramidIndex + 1).ToString() }
            });
        }
        return lines;
    }

    private List<OnlinePlayer> Rank()
    {
        var players = new List<OnlinePlayer>(mOnlineLobby.mOnlinePlayers.Values);
        players.Sort((a, b) => b.mScore.CompareTo(a.mScore));
        for (int i = 0; i < players.Count; i++)
        {
            if (!players[i].mLocalPlayer) continue;
            mCurrentPos = i + 1;
            mCurrentPlayerScore = players[i].mScore;
        }
        return players;
    }
}
