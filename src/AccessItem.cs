using System;
using UnityEngine;

namespace VI_Millionaire
{
    // One row of whatever an access screen is currently showing.
    //
    // Every menu in the mod is a flat, keyboard-driven list — see AccessScreen — so
    // this is the single shape all of them share.
    public sealed class AccessItem
    {
        // What is announced first while browsing ("Resume"). Never localised here —
        // callers pass an already-formatted string.
        public string Label = "";

        // A current value, appended to the label when the row is spoken
        // ("Resume: click to continue").
        public string Value = "";

        // Current state, expressed as speech ("on", "3 of 9"). Empty means none.
        // This is for state the user could not otherwise hear; rows that are simply
        // a control to press should leave it empty.
        public string Status = "";

        // Longer explanation appended only when the row is described in full, so
        // ordinary browsing stops being a wall of text.
        public string Detail = "";

        /// <summary>
        /// A disabled row still takes the cursor; Describe speaks DisabledReason or the generic
        /// "unavailable" in place of an empty Status, and ActivateCurrent speaks it instead of
        /// invoking Activate.
        /// </summary>
        public bool Enabled = true;

        // Why a disabled row cannot be used, spoken in place of a status and when
        // the row is activated.
        public string DisabledReason = "";

        // For screens that front a live game list: the game's own index, so the
        // screen can re-align its cursor when the list changes order underneath it.
        public int GameIndex = -1;

        /// <summary>
        /// Refresh uses this, compared with Equals, to keep the cursor on the same item after a
        /// rebuild; rows left with a null Tag fall back to keeping the same index.
        /// </summary>
        public object Tag;

        // Invoked when the row is activated. Left null for rows that only display.
        public Action Activate;

        public AccessItem()
        {
        }

        public AccessItem(string label)
        {
            // A null label is stored as empty so Describe and ToString never concatenate null.
            Label = label ?? "";
        }

        // What the user hears as the cursor arrives on this row. The full explanation
        // is deliberately excluded — it stays reachable through DescribeInFull for
        // the user who asks for it — and the position rides along on every move.
        public string Describe(int displayIndex, int total)
        {
            string status = Status;
            // A non-empty Status wins over the disabled reason, so a disabled row with its own
            // status never says why it is disabled while browsing.
            if (!Enabled && string.IsNullOrEmpty(status))
            {
                status = string.IsNullOrEmpty(DisabledReason) ? Loc.Get(Str.Unavailable) : DisabledReason;
            }

            // Label and value joined with a colon only when Value is set, so an empty value adds
            // no dangling ": ".
            string body = string.IsNullOrEmpty(Value) ? Label : Label + ": " + Value;
            return MenuHelper.Join(body, status, MenuHelper.FormatPosition(displayIndex, total));
        }

        // Everything, used when the user explicitly asks about the current row.
        public string DescribeInFull(int displayIndex, int total)
        {
            return MenuHelper.Join(Describe(displayIndex, total), Detail);
        }

        public override string ToString()
        {
            // No position or detail here: this is the line written per row into the screen dump.
            return MenuHelper.Join(Label, Value, Status);
        }
    }

    // An input event decoupled from Unity's event object.
    public struct AccessKey
    {
        public KeyCode Code;
        public bool Shift;
        public bool Control;
        public bool Alt;

        // The character the key produces, or 0 when it is not a printable character.
        public char Character;

        /// <summary>
        /// Character is 0 for keys that print nothing; IsLetterOrDigit relies on that to keep
        /// non-printing keys out of type-ahead.
        /// </summary>
        public AccessKey(KeyCode code, bool shift, bool control, bool alt, char character)
        {
            Code = code;
            Shift = shift;
            Control = control;
            Alt = alt;
            Character = character;
        }

        // No modifier changes what this key means.
        public bool Plain
        {
            get { return !Shift && !Control && !Alt; }
        }

        public bool Is(KeyCode code)
        {
            return Code == code;
        }

        public bool IsEnter
        {
            // The keypad Enter counts as Enter, so either key activates a row.
            get { return Code == KeyCode.Return || Code == KeyCode.KeypadEnter; }
        }

        public bool IsBack
        {
            // Escape and Backspace both mean back; screens that need Backspace for themselves opt
            // out through ClosesOnBack.
            get { return Code == KeyCode.Escape || Code == KeyCode.Backspace; }
        }

        public bool IsLetterOrDigit
        {
            get { return Character != 0 && char.IsLetterOrDigit(Character); }
        }

        public override string ToString()
        {
            string modifiers = "";
            if (Control) modifiers += "Ctrl+";
            if (Alt) modifiers += "Alt+";
            if (Shift) modifiers += "Shift+";
            // Diagnostic form, for example "Ctrl+Shift+Comma"; modifiers in a fixed order so the
            // same chord always prints the same way.
            return modifiers + Code;
        }
    }
}
