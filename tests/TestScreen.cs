/*
 * A test list screen built from a label list, whose validity a test can switch off, which claims
 * the cursor and counts its openings.
 */
using System.Collections.Generic;
using VI_Millionaire;

namespace Tests
{
    /// <summary>A plain list screen that owns the arrows, for the stack and router rules.</summary>
    public sealed class TestScreen : AccessScreen
    {
        public static readonly string[] Ten =
            { "Alpha", "Bravo", "Charlie", "Delta", "Echo", "Foxtrot", "Golf", "Hotel", "India", "Juliet" };

        private readonly string name;

        public TestScreen(string name, params string[] labels)
        {
            this.name = name;
            // With no labels given, the ten fixed names are used; either way they are copied, so
            // editing Labels leaves the caller's array untouched.
            Labels = new List<string>(labels.Length > 0 ? labels : Ten);
        }

        public List<string> Labels { get; }

        public bool Valid { get; set; } = true;

        public int Opened { get; private set; }

        public override string Name => name;

        public override bool StillValid => Valid;

        public override bool OwnsCursor => true;

        /// <summary>
        /// Items come from the current Labels, so label edits appear only after a rebuild.
        /// </summary>
        public override void Rebuild() => Items = Labels.ConvertAll(label => new AccessItem(label));

        protected override void OnOpened() => Opened++;
    }
}
