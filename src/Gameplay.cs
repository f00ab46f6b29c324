/*
 * Reads the running quiz out of the game's UI objects by reflection and turns it into plain values
 * for speech: question, answers, lifelines, prize ladder, audience vote, timer and shop balance.
 * Most readers start from Controller, which finds the live UIController and caches it by frame
 * number, so many reads in one frame share one lookup; AnswerStep caches the answer step object
 * the same way. Ladder sorts rungs by the figure in their text and sets LadderOrderKnown as a side
 * effect, which QuestionNumber and WalkAwayPrize read right after calling it. Reset drops the
 * cached controller and the ladder flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace VI_Millionaire
{
    public static class Gameplay
    {
        private static readonly string[] QuestionFields = new string[] { "mQuestion", "mQuestionTxt", "mQuestionText", "mQuestionLabel" };

        private static object cachedController;

        /// <summary>
        /// The live UIController or null. It tries the static sInstance first and falls back to a
        /// scene search when that is missing or destroyed, and runs the lookup at most once per
        /// frame number.
        /// </summary>
        public static object Controller
        {
            get
            {
                int frame;
                try { frame = Time.frameCount; }
                catch { frame = -1; }

                if (frame == cachedControllerFrame) return cachedController;
                cachedControllerFrame = frame;

                object controller = GameReflect.GetStatic<object>("UIController", "sInstance", null);
                if (!GameReflect.Alive(controller))
                    controller = GameReflect.FindActive("UIController");

                // A destroyed object is stored as null, so callers such as InGame only need a null
                // test.
                cachedController = GameReflect.Alive(controller) ? controller : null;

                return cachedController;
            }
        }

        /// <summary>
        /// Shop balance as text, or "" when nothing can be read. Without a menu it looks for an
        /// active MenuShop, then PackSelection. A formatted mNeurons label is preferred, with the
        /// raw mCurrentNeurons number as the fallback.
        /// </summary>
        public static string Balance(object menu = null)
        {
            object host = menu;
            if (host == null) host = GameReflect.FindActive("MenuShop");
            if (host == null) host = GameReflect.FindActive("PackSelection");
            if (host == null) return "";

            object player = GameReflect.GetMember(host, "mPlayerInfo");
            if (player == null) return "";

            string formatted = GameReflect.TextField(player, "mNeurons");
            if (!string.IsNullOrEmpty(formatted)) return formatted;

            // int.MinValue is passed as the default and serves as the "not read" marker.
            int raw = GameReflect.Get(player, "mCurrentNeurons", int.MinValue);
            if (raw != int.MinValue) return raw.ToString();

            return "";
        }

        /// <summary>
        /// The answer-step cache is not cleared here; it is refreshed on the next frame anyway.
        /// </summary>
        public static void Reset()
        {
            cachedController = null;
            cachedControllerFrame = -1;
            LadderOrderKnown = false;
        }

        public static bool InGame { get { return Controller != null; } }

        /// <summary>
        /// Tries each QuestionFields name in order. For each member found it takes the member's
        /// shown text, or else the text of its embedded mText, and moves on when both are empty.
        /// </summary>
        public static string QuestionText()
        {
            object controller = Controller;
            if (controller == null) return "";

            for (int i = 0; i < QuestionFields.Length; i++)
            {
                object field = GameReflect.GetMember(controller, QuestionFields[i]);
                if (field == null) continue;

                string text = GameReflect.TextOf(field);
                if (!string.IsNullOrEmpty(text)) return text;

                string embedded = GameReflect.TextField(field, "mText");
                if (!string.IsNullOrEmpty(embedded)) return embedded;
            }

            return "";
        }

        public struct AnswerSlot
        {
            public int Index;
            public string Letter;
            public string Text;
            public bool Visible;
        }

        /// <summary>
        /// Builds one slot per mAnswers entry, reading text and visibility from that entry's
        /// mAnswer child, so Index and Letter follow list position. The list is empty outside a
        /// game or when there is no answer list.
        /// </summary>
        public static List<AnswerSlot> Answers()
        {
            List<AnswerSlot> slots = new List<AnswerSlot>();
            object controller = Controller;
            if (controller == null) return slots;

            IList strip = GameReflect.GetList(controller, "mAnswers");
            if (strip == null) return slots;

            for (int i = 0; i < strip.Count; i++)
            {
                object unit = GameReflect.GetMember(strip[i], "mAnswer");
                slots.Add(new AnswerSlot
                {
                    Index = i,
                    Letter = MenuHelper.AnswerLetter(i),
                    Text = GameReflect.TextOf(unit),
                    Visible = GameReflect.IsVisible(unit)
                });
            }

            // If no answer looks visible, treat them all as readable.
            bool anyVisible = false;
            for (int i = 0; i < slots.Count; i++) if (slots[i].Visible) { anyVisible = true; break; }
            // With four hidden answers, all four come back with Visible set to true; if even one
            // answer is visible, every flag is kept as read.
            if (!anyVisible)
                for (int i = 0; i < slots.Count; i++)
                {
                    // AnswerSlot is a struct, so each slot is copied, changed and written back;
                    // assigning slots[i].Visible directly would not compile.
                    AnswerSlot slot = slots[i];
                    slot.Visible = true;
                    slots[i] = slot;
                }

            return slots;
        }

        /// <summary>
        /// Speech text for an option: the letter alone when the text is empty; otherwise the
        /// letter, a period, a space and the text when AnnounceAnswerLetters is on, or the text
        /// alone when it is off.
        /// </summary>
        public static string DescribeAnswer(AnswerSlot slot)
        {
            if (string.IsNullOrEmpty(slot.Text)) return slot.Letter;
            return AccessSettings.AnnounceAnswerLetters ? slot.Letter + ". " + slot.Text : slot.Text;
        }

        /// <summary>Index of the option the game itself is pointing at, or -1.</summary>
        public static int HighlightedAnswer()
        {
            return GameReflect.Get(Controller, "mCurrentAnswerHighlighted", -1);
        }

        /// <summary>
        /// Whether a selected option has been locked in.
        /// False while the player is still deciding.
        /// </summary>
        public static bool AnswerLockedIn()
        {
            return GameReflect.Get(AnswerStep, "mAnswerSelected", false);
        }

        /// <summary>
        /// Writes the game's highlight index, then repaints the highlight graphics so that the
        /// drawn glow matches it. Does nothing outside a game.
        /// </summary>
        public static void SetHighlightedAnswer(int index)
        {
            object controller = Controller;
            if (controller == null) return;

            GameReflect.Set(controller, "mCurrentAnswerHighlighted", index);
            PaintHighlight(GameReflect.GetList(controller, "mAnswers"), index);
        }

        /// <summary>
        /// Enables the mHighlight graphic of the entry at index and disables all the others, so an
        /// index outside the list turns every glow off. The first failure is logged and ends the
        /// loop, and later entries keep their state.
        /// </summary>
        private static void PaintHighlight(IList strip, int index)
        {
            if (strip == null) return;

            for (int i = 0; i < strip.Count; i++)
            {
                try
                {
                    Graphic glow = GameReflect.GetMember(strip[i], "mHighlight") as Graphic;
                    // ReferenceEquals catches a real null, and Unity's overloaded == also catches
                    // a destroyed object, which would throw when its enabled flag is touched.
                    if (ReferenceEquals(glow, null) || glow == null) continue;
                    glow.enabled = i == index;
                }
                catch (Exception ex)
                {
                    Log.Exception("Gameplay.PaintHighlight", ex);
                    break;
                }
            }
        }

        /// <summary>
        /// The game's own index of the right option, or -1.
        /// </summary>
        public static int CorrectAnswerIndex()
        {
            return GameReflect.InvokeResult(Controller, "GetRightAnswerValue", -1);
        }

        public struct LifelineSlot
        {
            public int Index;
            public string Name;
            public bool Available;
        }

        /// <summary>
        /// Builds one slot per mLifelines entry, in list order, named from the entry's mValue and
        /// with availability from LifelineAvailable. The list is empty outside a game.
        /// </summary>
        public static List<LifelineSlot> Lifelines()
        {
            List<LifelineSlot> slots = new List<LifelineSlot>();
            object controller = Controller;
            if (controller == null) return slots;

            IList strip = GameReflect.GetList(controller, "mLifelines");
            if (strip == null) return slots;

            for (int i = 0; i < strip.Count; i++)
            {
                object entry = strip[i];
                slots.Add(new LifelineSlot
                {
                    Index = i,
                    Name = MenuHelper.Humanize(GameReflect.GetMember(entry, "mValue")),
                    Available = LifelineAvailable(entry)
                });
            }

            return slots;
        }

        /// <summary>
        /// A bool mUsed is read directly, with true meaning spent. Any other mUsed is treated as a
        /// marker object, and the lifeline counts as available when that object is missing or not
        /// drawn.
        /// </summary>
        private static bool LifelineAvailable(object entry)
        {
            object used = GameReflect.GetMember(entry, "mUsed");
            if (used is bool) return !(bool)used;

            return used == null || !GameReflect.IsVisible(used);
        }

        public static int HighlightedLifeline()
        {
            return GameReflect.Get(Controller, "mCurrentLifelineHighlighted", -1);
        }

        private static int cachedControllerFrame = -1;
        private static int cachedAnswerStepFrame = -1;
        private static object cachedAnswerStep;

        /// <summary>
        /// The active answer step, found as AnswerStep or else AnswerOnline and cached per frame
        /// like Controller. It is null when neither is alive.
        /// </summary>
        public static object AnswerStep
        {
            get
            {
                int frame;
                try { frame = Time.frameCount; }
                catch { frame = -1; }

                if (frame == cachedAnswerStepFrame) return cachedAnswerStep;
                cachedAnswerStepFrame = frame;

                object step = GameReflect.FindActive("AnswerStep");
                if (!GameReflect.Alive(step))
                    step = GameReflect.FindActive("AnswerOnline");

                cachedAnswerStep = GameReflect.Alive(step) ? step : null;

                return cachedAnswerStep;
            }
        }

        /// <summary>
        /// True when any lifeline's highlight graphic is drawn; GameplayWatcher opens the lifeline
        /// screen on this. Always false while OnlineFlow is active.
        /// </summary>
        public static bool InLifelineContext()
        {
            if (OnlineFlow.Active) return false;

            IList strip = GameReflect.GetList(Controller, "mLifelines");
            if (strip == null) return false;

            for (int i = 0; i < strip.Count; i++)
                if (GameReflect.IsVisible(GameReflect.GetMember(strip[i], "mHighlight"))) return true;

            return false;
        }

        /// <summary>
        /// Which lifeline is highlighted, read from the drawn highlight rather than from the
        /// controller's own index.
        /// </summary>
        public static int HighlightedLifelineByImage()
        {
            IList strip = GameReflect.GetList(Controller, "mLifelines");
            if (strip == null) return -1;

            for (int i = 0; i < strip.Count; i++)
                if (GameReflect.IsVisible(GameReflect.GetMember(strip[i], "mHighlight"))) return i;

            return -1;
        }

        /// <summary>
        /// Unlike SetHighlightedAnswer, this only writes the index and repaints no graphics.
        /// </summary>
        public static void SetHighlightedLifeline(int index)
        {
            object controller = Controller;
            if (controller == null) return;

            GameReflect.Set(controller, "mCurrentLifelineHighlighted", index);
        }

        /// <summary>
        /// Index is the entry's position in the game's mSteps list, Value is the figure parsed from
        /// Text (-1 when there is none), and IsCurrent comes from mPyramidIndex.
        /// </summary>
        public struct Rung
        {
            public int Index;
            public string Text;
            public double Value;
            public bool IsCurrent;
        }

        /// <summary>
        /// Reads every mSteps entry that has non-empty mValue text. Because of skipped entries and
        /// sorting, a rung's list position can differ from its Index. The sort is ascending by
        /// Value, so texts "1,000", "100" and "500" come back in the order 100, 500, 1,000.
        /// </summary>
        public static List<Rung> Ladder()
        {
            List<Rung> rungs = new List<Rung>();
            object controller = Controller;
            if (controller == null) return rungs;

            IList strip = GameReflect.GetList(controller, "mSteps");
            if (strip == null) return rungs;

            int current = GameReflect.Get(controller, "mPyramidIndex", -1);

            for (int i = 0; i < strip.Count; i++)
            {
                object step = strip[i];
                string text = GameReflect.TextField(step, "mValue");
                if (string.IsNullOrEmpty(text)) continue;

                rungs.Add(new Rung { Index = i, Text = text, Value = ParseAmount(text), IsCurrent = i == current });
            }

            // Rungs are sorted by their figure, but only when every rung yields one.
            bool orderable = true;
            for (int i = 0; i < rungs.Count; i++)
                if (rungs[i].Value < 0) { orderable = false; break; }

            // A ladder with one rung or none counts as ordered. When any figure fails to parse,
            // the game's order is kept and the flag is false, so the position-based readers return
            // nothing.
            LadderOrderKnown = orderable || rungs.Count <= 1;

            if (orderable && rungs.Count > 1)
                rungs.Sort(delegate(Rung a, Rung b) { return a.Value.CompareTo(b.Value); });

            return rungs;
        }

        public static bool LadderOrderKnown { get; private set; }

        /// <summary>
        /// Returns the text of the rung marked current, or "" when no rung is current; it does not
        /// check LadderOrderKnown.
        /// </summary>
        public static string CurrentPrize()
        {
            List<Rung> rungs = Ladder();
            for (int i = 0; i < rungs.Count; i++)
                if (rungs[i].IsCurrent) return rungs[i].Text;

            return "";
        }

        /// <summary>
        /// What the player is guaranteed if they walk away now: the prize of the rung below
        /// the one being played.
        /// </summary>
        public static string WalkAwayPrize()
        {
            List<Rung> rungs = Ladder();
            if (!LadderOrderKnown) return "";

            for (int i = 0; i < rungs.Count; i++)
            {
                if (!rungs[i].IsCurrent) continue;
                // After the ascending sort, the previous entry is the next smaller prize. With
                // 100, 500 and 1,000 and 500 current, this gives "100"; when the lowest rung is
                // current it gives "".
                return i > 0 ? rungs[i - 1].Text : "";
            }

            return "";
        }

        /// <summary>
        /// The 1-based position of the current rung in the sorted ladder, for example 3 for the
        /// third smallest prize. It is 0 when the order is unknown or no rung is current.
        /// </summary>
        public static int QuestionNumber()
        {
            List<Rung> rungs = Ladder();
            if (!LadderOrderKnown) return 0;

            for (int i = 0; i < rungs.Count; i++)
                if (rungs[i].IsCurrent) return i + 1;

            return 0;
        }

        /// <summary>
        /// Counts only rungs that have text, and also refreshes LadderOrderKnown because it calls
        /// Ladder.
        /// </summary>
        public static int LadderSize()
        {
            return Ladder().Count;
        }

        /// <summary>The public's vote, one entry per option, read off the result tiles.</summary>
        public static List<string> AudienceResult()
        {
            List<string> results = new List<string>();
            object controller = Controller;
            if (controller == null) return results;

            IList tiles = GameReflect.GetList(controller, "askPublicContainers");
            if (tiles == null) return results;

            // A skipped tile still uses its own position for its letter, so an empty second tile
            // does not shift the third tile's letter.
            for (int i = 0; i < tiles.Count; i++)
            {
                string percent = GameReflect.TextField(tiles[i], "percent");
                if (string.IsNullOrEmpty(percent)) continue;

                results.Add(MenuHelper.AnswerLetter(i) + " " + percent);
            }

            return results;
        }

        private static readonly string[] TimerFields = new string[] { "mAnswerTimerText", "mClockDigital" };

        /// <summary>
        /// Whole seconds left, or -1. An int member is used as is, and a float is rounded up, so
        /// 12.3 reads as 13. Any other member is read as shown text through ParseSeconds; a hidden
        /// or unreadable one passes on to the next name.
        /// </summary>
        public static int SecondsRemaining()
        {
            object controller = Controller;
            if (controller == null) return -1;

            for (int i = 0; i < TimerFields.Length; i++)
            {
                object value = GameReflect.GetMember(controller, TimerFields[i]);
                if (value == null) continue;

                if (value is float) return (int)Math.Ceiling((float)value);
                if (value is int) return (int)value;

                if (!GameReflect.IsVisible(value)) continue;

                int parsed = ParseSeconds(GameReflect.TextOf(value));
                if (parsed >= 0) return parsed;
            }

            return -1;
        }

        /// <summary>
        /// Takes the figure from the digits alone, dropping separators and symbols: "1 000 €" gives
        /// 1000 and "32,000" gives 32000. Text with no digits gives -1, which marks the ladder as
        /// unsortable.
        /// </summary>
        private static double ParseAmount(string text)
        {
            if (string.IsNullOrEmpty(text)) return -1;

            StringBuilder digits = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
                if (char.IsDigit(text[i])) digits.Append(text[i]);

            if (digits.Length == 0) return -1;

            double amount;
            return double.TryParse(digits.ToString(), System.Globalization.NumberStyles.Integer,
                System.Globalization.CultureInfo.InvariantCulture, out amount) ? amount : -1;
        }

        /// <summary>
        /// Reads "m:ss" or a bare number: "1:05" gives 65 and "42" gives 42. A part that is not a
        /// number gives -1. A leading colon skips the m:ss branch, so ":30" fails as a plain number
        /// and gives -1.
        /// </summary>
        private static int ParseSeconds(string text)
        {
            if (string.IsNullOrEmpty(text)) return -1;

            string trimmed = text.Trim();
            int colon = trimmed.IndexOf(':');
            if (colon > 0)
            {
                int minutes;
                int seconds;
                if (int.TryParse(trimmed.Substring(0, colon), out minutes) && int.TryParse(trimmed.Substring(colon + 1), out seconds))
                    return minutes * 60 + seconds;

                return -1;
            }

            int plain;
            if (!int.TryParse(trimmed, out plain)) return -1;

            return plain;
        }
    }
}
