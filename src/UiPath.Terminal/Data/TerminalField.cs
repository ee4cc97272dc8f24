/*
 * Describes one field on a terminal screen: its start and end coordinates, length, text, display
 * attributes, LabeledBy and FollowedBy strings, and an index. A new field starts with -1
 * coordinates, a -1 index and empty strings. Clone copies a field, and ResetMetadata clears only
 * its label links and index.
 */
using System;

namespace UiPath.Terminal.Data
{
    public class TerminalField
    {
        /// <summary>
        /// The sentinel -1 marks coordinates or an index that have not been set. These are static
        /// readonly fields, not compile-time constants.
        /// </summary>
        public static readonly int InvalidCoordinate = -1;
        public static readonly int InvalidIndex = -1;

        public int RowStart { get; set; }
        public int ColStart { get; set; }
        public int RowEnd { get; set; }
        public int ColEnd { get; set; }
        public int Length { get; set; }
        public string Text { get; set; }
        public bool Modified { get; set; }
        public bool Protected { get; set; }
        public bool LightPen { get; set; }
        public bool Visible { get; set; }
        public bool Reverse { get; set; }
        public bool Underline { get; set; }
        public bool Blink { get; set; }
        public int ForegroundColor { get; set; }
        public int BackgroungColor { get; set; }
        public string LabeledBy { get; set; }
        public string FollowedBy { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// Derived from Protected and has no setter; a protected field reports false.
        /// </summary>
        public bool Editable
        {
            get { return !this.Protected; }   
        }

        public TerminalField()
        {
            Text = string.Empty;
            Length = 0;
            RowStart = ColStart = RowEnd = ColEnd = InvalidCoordinate;
            Protected = LightPen = Modified = false;
            Visible = true;
            Reverse = false;
            Underline = false;
            Blink = false;
            ForegroundColor = 0;
            BackgroungColor = 0;
            LabeledBy = FollowedBy = string.Empty;
            Index = InvalidIndex;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, but every member is an int, a bool or a string, so
        /// the copy shares nothing mutable with the source.
        /// </summary>
        public TerminalField Clone()
        {
            return (TerminalField) this.MemberwiseClone();
        }

        /// <summary>
        /// Leaves the coordinates, length, text and display attributes untouched.
        /// </summary>
        public void ResetMetadata()
        {
            LabeledBy = FollowedBy = string.Empty;
            Index = InvalidIndex;
        }
    }
}
