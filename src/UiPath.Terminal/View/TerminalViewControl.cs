/*
 * Renders a fixed grid of terminal rows and columns as a text block whose inlines are
 * position-tagged runs, each covering an inclusive column range on one 1-based row, with line
 * breaks between rows. Refresh either rebuilds the grid from a screen's field list or fills a
 * blank grid from its raw text, then redraws the blinking cursor; UpdateField later rewrites or
 * splits the run that covers a field's cells. Mouse handlers on the runs turn presses into field
 * highlights and field events, and turn drags into a rectangular cell selection drawn on a
 * separate visual. Layout, cursor drawing and hit-testing all share one measured character-cell
 * size.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using UiPath.Terminal.Data;
using UiPath.Terminal.Events;

namespace UiPath.Terminal.View
{
    public class TerminalViewControl : TextBlock
    {
        /// <summary>
        /// Padding character for blank cells, for text shorter than its cell range, and for the
        /// gaps around fields.
        /// </summary>
        private static readonly char FILL = ' ';
        /// <summary>
        /// Null while no drag selection is shown; HasSelection and the selection drawing both
        /// depend on this.
        /// </summary>
        private DrawingVisual selectionVisual = null;
        /// <summary>
        /// Extra visuals drawn over the text, holding at most the cursor line and the selection
        /// rectangle.
        /// </summary>
        private VisualCollection _children;
        private Visual _cursor;
        private readonly Brush selectionBrush = new SolidColorBrush(Colors.Orange);
        /// <summary>
        /// Width and height of one character cell, measured in ResetLayout; every pixel-to-cell and
        /// cell-to-pixel conversion divides or multiplies by it.
        /// </summary>
        private Size _charCellSize;
        /// <summary>
        /// Selection corners in 1-based cell coordinates; they may be in any order, and readers
        /// take the min and max of each axis.
        /// </summary>
        private CursorPosition selectionStart = new CursorPosition();
        private CursorPosition selectionEnd = new CursorPosition();

        private int _rows = 24;
        private int _columns = 80;
        /// <summary>
        /// (-1, -1) marks that no cursor position has been set since the last layout reset.
        /// </summary>
        private CursorPosition _cursorPosition = new CursorPosition(-1, -1);

        public event CursorChangedEventHandler CursorChanged;

        /// <summary>
        /// Setting either dimension rebuilds the blank grid at once, which discards any shown
        /// fields and the cursor.
        /// </summary>
        public int Rows
        {
            get => _rows;
            set
            {
                _rows = value;
                ResetLayout();
            }
        }

        public int Columns
        {
            get => _columns;
            set
            {
                _columns = value;
                ResetLayout();
            }
        }

        /// <summary>
        /// Bubbling routed event carrying the clicked field, or null, and the mouse button.
        /// </summary>
        public static readonly RoutedEvent TerminalFieldMouseDownEvent =
            EventManager.RegisterRoutedEvent(nameof(TerminalFieldMouseDown), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TerminalViewControl));

        public event RoutedEventHandler TerminalFieldMouseDown
        {
            add { AddHandler(TerminalFieldMouseDownEvent, value); }
            remove { RemoveHandler(TerminalFieldMouseDownEvent, value); }
        }

        /// <summary>
        /// Shared by every cursor visual: it fades the cursor brush from black to white over 300 ms
        /// and repeats forever.
        /// </summary>
        private ColorAnimation _cursorAnimation = new ColorAnimation(Colors.Black, Colors.White, TimeSpan.FromMilliseconds(300))
        {
            RepeatBehavior = RepeatBehavior.Forever,
            AccelerationRatio = 1
        };

        public TerminalViewControl()
        {
            // Parenting the collection to this control makes the added visuals part of its visual
            // tree.
            _children = new VisualCollection(this);
            selectionBrush.Opacity = 0.75;
            TextAlignment = TextAlignment.Left;
            this.Background = Brushes.Black;
            this.Foreground = Brushes.White;
            this.FontFamily = new FontFamily("Lucida Console, Consolas");
            this.FontSize = 16;

            // Builds the initial 24 by 80 blank grid and measures the cell size with the font set
            // above, so the font has to be assigned first.
            ResetLayout();
            this.MouseDown += TerminalViewControl_MouseDown;
        }

        /// <summary>
        /// Exposing the extra visuals here lets the cursor and selection drawings take part in
        /// rendering and hit testing.
        /// </summary>
        protected override int VisualChildrenCount => _children.Count;

        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= _children.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index), "Invalid child index");
            }

            return _children[index];
        }

        /// <summary>
        /// Runs for presses anywhere on the control, including those bubbling up from the runs.
        /// Unlike PointToPosition it does not clamp: with a 20-pixel cell height, Y = 45 gives row
        /// 1 + 2 = 3, and a point past the grid yields a row beyond Rows. The cursor line is only
        /// redrawn on the next UpdateCursor.
        /// </summary>
        private void TerminalViewControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var position = e.GetPosition((UIElement)sender);
            _cursorPosition.Row = 1 + (int)Math.Floor(position.Y / _charCellSize.Height);
            _cursorPosition.Column = 1 + (int)Math.Floor(position.X / _charCellSize.Width);
            CursorChanged?.Invoke(this, new CursorChangedEventArgs(_cursorPosition));
        }

        public void UpdateCursor(CursorPosition cursorPosition)
        {
            if (cursorPosition == null)
            {
                return;
            }
            // Copies the coordinates, so later in-place edits to the caller's object do not move
            // the cursor.
            _cursorPosition = new CursorPosition(cursorPosition.Row, cursorPosition.Column);
            if (_cursor != null)
            {
                this._children.Remove(_cursor);
            }

            // An empty text block has no grid to place the cursor on, so the old line is removed
            // and no new one is drawn.
            if (!this.Inlines.Any())
            {
                return;
            }

            _cursor = GetCursorVisual();
            _children.Add(_cursor);
        }

        private Visual GetCursorVisual()
        {
            DrawingVisual visual = new DrawingVisual();

            var dc = visual.RenderOpen();

            Brush brush = new SolidColorBrush(Colors.White);

            // The line spans the bottom edge of the cursor cell: with a 10 by 20 cell, row 2 and
            // column 3 give a line from (20, 40) to (30, 40).
            Point start = new Point((_cursorPosition.Column - 1) * _charCellSize.Width, _cursorPosition.Row * _charCellSize.Height);
            Point end = new Point(_cursorPosition.Column * _charCellSize.Width, _cursorPosition.Row * _charCellSize.Height);

            dc.DrawLine(new Pen(brush, 3), start, end);

            // The line keeps using this brush, so animating its color makes the drawn cursor
            // pulse.
            brush.BeginAnimation(SolidColorBrush.ColorProperty, _cursorAnimation);
            dc.Close();

            return visual;
        }

        /// <summary>
        /// Rebuilds the grid as one blank run per row, each covering columns 1 to Columns. These
        /// runs carry no Tag, so clicks on them report a null field.
        /// </summary>
        private void ResetLayout()
        {
            this.Inlines.Clear();
            for (int i = 1; i <= Rows; i++)
            {
                var positionRun = new PositionRun(i, 1, Columns, new string(FILL, Columns));
                positionRun.MouseDown += Inline_MouseDown;
                positionRun.MouseMove += Inline_MouseMove;
                positionRun.MouseUp += Inline_MouseUp;
                this.Inlines.Add(positionRun);
                this.Inlines.Add(new LineBreak());
            }
            // The cell size comes from the letter M in the current font, which treats every
            // character as having that same width.
            var formattedText = new FormattedText(
                "M",
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch),
                this.FontSize,
                Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            _charCellSize.Width = formattedText.Width;
            _charCellSize.Height = formattedText.Height;

            // The cursor position and visual are dropped because they no longer match the rebuilt
            // grid.
            _cursorPosition.Row = -1;
            _cursorPosition.Column = -1;
            if (_cursor != null)
            {
                _children.Remove(_cursor);
            }
        }

        /// <summary>
        /// The dimensions are stored without a rebuild. The field path lays out rows itself, while
        /// the raw-text path rebuilds the grid at the new size before writing into it. A null
        /// screen leaves a blank grid, and the cursor is then placed from the screen if it has one.
        /// </summary>
        public void Refresh(ScreenData screen)
        {
            if (screen != null && screen.Size != null)
            {
                _rows = screen.Size.Rows;
                _columns = screen.Size.Columns;
            }

            if (screen == null)
            {
                ResetLayout();
                return;
            }
            // BulkAddFields clears the inlines itself and rebuilds the whole screen from the field
            // list.
            if (screen.Fields != null && screen.Fields.Any())
            {
                BulkAddFields(screen);
            }
            else
            {
                // The reset has to run first so that RefreshRow finds one blank run per row at the
                // new size.
                ResetLayout();
                RefreshRawText(screen);
            }
            UpdateCursor(screen.Cursor);
        }

        private void RefreshRawText(ScreenData screen)
        {
            if (string.IsNullOrEmpty(screen.RawText))
            {
                return;
            }
            try
            {
                // Text with line breaks is treated as one screen row per line; text without them
                // is cut into consecutive slices of Columns characters.
                var rawRows = screen.RawText.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                if (rawRows.Length > 1)
                {
                    for (var i = 0; i < rawRows.Length; i++)
                    {
                        // Each line is cut to the grid width. Lines beyond Rows find no run in
                        // RefreshRow and are skipped.
                        RefreshRow(i, rawRows[i].Substring(0, Math.Min(rawRows[i].Length, Columns)));
                    }
                }
                else
                {
                    // Row i takes characters i * Columns through i * Columns + Columns - 1, so
                    // with 80 columns row 0 gets 0 to 79 and row 1 gets 80 to 159. Text shorter
                    // than Rows * Columns makes Substring throw, and the rows already written stay
                    // as they are.
                    for (var i = 0; i < Rows; i++)
                    {
                        // the text does not have line breaks, so the rows are on a continuous stream
                        RefreshRow(i, screen.RawText.Substring(i * Columns, Columns));
                    }
                }
            }
            catch (Exception e)
            {
                // Failures are only traced, so a bad raw text leaves the grid partly filled
                // instead of stopping the refresh.
                Trace.TraceError("Error formatting text for wizard: " + e.ToString());
            }
        }

        /// <summary>
        /// rowIndex is zero-based while runs use 1-based rows. Only the first run of that row is
        /// replaced, which after ResetLayout is the row's single full-width run, and rewritten rows
        /// are shown in lime.
        /// </summary>
        public void RefreshRow(int rowIndex, string rowText)
        {
            // identify the row to update
            var positionRun = (PositionRun)this.Inlines.FirstOrDefault(x => x is PositionRun && ((PositionRun)x).Row == rowIndex + 1);

            if (positionRun == null)
            {
                return;
            }

            positionRun.Text = rowText;
            positionRun.Foreground = Brushes.Lime;
        }

        public void UpdateField(TerminalField field)
        {
            SetField(field);
        }

        /// <summary>
        /// Sets a field value on the terminal display
        /// </summary>
        /// <param name="field"></param>
        private void SetField(TerminalField field)
        {
            // Every row the field touches, from RowStart to RowEnd inclusive, is updated
            // separately by SetFieldRow.
            for (var i = field.RowStart; i <= field.RowEnd; i++)
            {
                SetFieldRow(field, i);
            }
        }

        /// <summary>
        /// Uses a one-time inline collection initialization for ocassions when multiple fields need to be shown
        /// </summary>
        /// <param name="screen"></param>
        private void BulkAddFields(ScreenData screen)
        {
            // clear inlines collection
            this.Inlines.Clear();

            // keep a list of inlines for second-stage processing
            var inlines = new List<Object>();

            // form the screen inch by inch
            var crtRow = 1;
            // Runs are emitted in field order and line breaks only move forward, so the screen
            // lays out correctly only when fields arrive in row-then-column order. A field on an
            // earlier row is appended to the current line, and rows after the last field get no
            // line break.
            foreach (var field in screen.Fields)
            {
                var crtRowField = field.RowStart;
                while (crtRowField <= field.RowEnd)
                {
                    // Line breaks are added until the output reaches the row being written, which
                    // also produces the blank rows between fields.
                    while (crtRowField > crtRow)
                    {
                        inlines.Add(new LineBreak());
                        crtRow++;
                    }
                    // Only a field's first row starts at ColStart and only its last row ends at
                    // ColEnd; rows in between span the full width.
                    var crtColStart = crtRowField > field.RowStart ? 1 : field.ColStart;
                    var crtColEnd = crtRowField < field.RowEnd ? Columns : field.ColEnd;

                    // The range checks apply to the whole field, so an out-of-range field is
                    // skipped and traced once for each row it spans.
                    if (crtColStart > crtColEnd || field.RowStart > Rows || field.RowEnd > Rows || field.ColStart > Columns || field.ColEnd > Columns)
                    {
                        // invalid field, abort current field
                        Trace.TraceWarning($"TerminalViewControl warning: invalid field encountered at RowStart={field.RowStart}, ColStart={field.ColStart}, RowEnd={field.RowEnd}, ColEnd={field.ColEnd}");
                        crtRowField++;
                        continue;
                    }
                    try
                    {
                        // skip counts the field's characters already used by earlier rows: the
                        // rest of the first row plus each full middle row. With 80 columns, a
                        // field from row 3 column 71 to row 4 column 5 gives skip 10 and take 5 on
                        // row 4, so that row shows characters 10 to 14 of the text.
                        var skip = crtRowField > field.RowStart ? (Columns - field.ColStart + 1) + (crtRowField - field.RowStart - 1) * Columns : 0;

                        var take = crtColEnd - crtColStart + 1;
                        // Padding first lets short text fill its cells with blanks instead of
                        // making Substring throw.
                        var crtText = field.Text.PadRight(skip + take, FILL).Substring(skip, take);

                        PositionRun cur = null;

                        // A field that does not start at column 1 leaves a gap before it on its
                        // first row. That gap is filled either by a separate blank run or by
                        // widening this run.
                        if (field.ColStart > 1)
                        {
                            // not full row, look for previous field in collection
                            cur = (PositionRun)inlines.LastOrDefault(x => x is PositionRun && ((PositionRun)x).Row == crtRowField && ((PositionRun)x).ColEnd < crtColStart);

                            var crtSkip = 0;
                            var crtTake = 0;
                            var fakeText = string.Empty;

                            // When the row has no earlier run, the gap starts at column 1;
                            // otherwise it starts just after that run's ColEnd.
                            if (cur == null)
                            {
                                // see UIA-9424. fixed by adding seperators between consecutive fields
                                if (field.Blink || field.Underline || field.Reverse)
                                {
                                    // For underlined, reversed or blinking fields, the gap becomes
                                    // its own plain blank run, which keeps the field's run and
                                    // styling to its own columns. Its ColEnd is crtColStart - 1,
                                    // so a field at column 10 gets a separator over columns 1 to
                                    // 9.
                                    crtSkip = 1;
                                    crtTake = crtColStart - 1;
                                    fakeText = new string(FILL, crtColStart - 1);
                                }
                                else
                                {
                                    // For plain fields the run itself is widened to column 1 and
                                    // left-padded. A field at columns 10 to 15 becomes a run over
                                    // 1 to 15 with nine leading blanks, drawn in the field's
                                    // colors.
                                    crtColStart = 1;
                                    crtText = crtText.PadLeft(crtColEnd, FILL);
                                }
                            }
                            else
                            {
                                if (field.Blink || field.Underline || field.Reverse)
                                {
                                    if (field.ColStart - cur.ColEnd > 1)
                                    {
                                        // With a previous run ending at column 5 and the field
                                        // starting at column 10, the separator covers columns 6 to
                                        // 9 with four blanks; adjacent fields need no separator.
                                        crtSkip = cur.ColEnd + 1;
                                        crtTake = crtColStart - 1;
                                        fakeText = new string(FILL, crtColStart - cur.ColEnd - 1);
                                    }
                                }
                                else
                                {
                                    // Widening instead starts the run right after the previous
                                    // one. A previous run ending at 5 and a field at 10 to 15 give
                                    // a run over 6 to 15, with the text padded to 10 characters.
                                    crtColStart = cur.ColEnd + 1;
                                    crtText = crtText.PadLeft(crtColEnd - cur.ColEnd, FILL);
                                }
                            }

                            // The separator keeps the control's default colors and has no
                            // decorations, but it carries the field as its Tag, so clicks on it
                            // still report the field.
                            if (crtSkip > 0)
                            {
                                // for the sake of the UI, we need to use a separate Run element for these ones
                                var fakeRun = new PositionRun(crtRowField, crtSkip, crtTake, fakeText) { Tag = field };

                                fakeRun.MouseDown += Inline_MouseDown;
                                fakeRun.MouseMove += Inline_MouseMove;
                                fakeRun.MouseUp += Inline_MouseUp;

                                inlines.Add(fakeRun);
                            }
                        }

                        // The field's packed ARGB ints become the run's brushes, for example
                        // 0xFF00FF00 gives alpha 255, red 0, green 255, blue 0. The Tag lets the
                        // mouse handlers report this field.
                        var run = new PositionRun(crtRowField, crtColStart, crtColEnd, crtText)
                        {
                            Foreground = new SolidColorBrush(ToMediaColor(field.ForegroundColor)),
                            Background = new SolidColorBrush(ToMediaColor(field.BackgroungColor)),
                            Tag = field
                        };

                        if (field.Underline) //enable baseline if underline attribute
                        {
                            // A default TextDecoration is drawn at the underline position.
                            run.TextDecorations.Add(new TextDecoration());
                        }

                        run.MouseDown += Inline_MouseDown;
                        run.MouseMove += Inline_MouseMove;
                        run.MouseUp += Inline_MouseUp;

                        inlines.Add(run);
                    }
                    catch (Exception e)
                    {
                        // See UIA-9484. just to be safe in production, we just warn and don't abort the command
                        Trace.TraceWarning($"TerminalViewControl warning: Exception encountered for field at RowStart={field.RowStart}, ColStart={field.ColStart}, RowEnd={field.RowEnd}, ColEnd={field.ColEnd}, Exception={e.Message}");
                    }
                    finally
                    {
                        // Advancing in finally moves on to the next row even after a failure, so a
                        // bad row cannot repeat forever.
                        crtRowField++;
                    }
                }
            }

            // perform only one Inlines.AddRange call on the entire collection (also avoid copy to new list)
            this.Inlines.AddRange(inlines);
        }

        /// <summary>
        /// Updates one row of an already laid-out field. A run with exactly the row's column range
        /// gets the new text and colors in place. Otherwise the first run covering the whole range
        /// is replaced by blank runs before and after it plus a new field run.
        /// </summary>
        private void SetFieldRow(TerminalField field, int crtRow)
        {
            var fieldColStart = crtRow > field.RowStart ? 1 : field.ColStart;
            var fieldColEnd = crtRow < field.RowEnd ? Columns : field.ColEnd;

            if (fieldColStart > fieldColEnd)
            {
                return;
            }

            // update run (same positional coordinates)
            var skip = crtRow > field.RowStart ? (Columns - field.ColStart + 1) + (crtRow - field.RowStart - 1) * Columns : 0;

            var take = fieldColEnd - fieldColStart + 1;

            // This uses the same skip and take slicing as BulkAddFields, so a field's text flows
            // across its rows the same way in both paths.
            var crtText = field.Text.PadRight(skip + take, FILL).Substring(skip, take);

            // Both Col and ColEnd must match, so a run widened to column 1 during bulk layout does
            // not match and goes to the splitting path below.
            var run = this.Inlines.FirstOrDefault(x => (x is PositionRun && ((PositionRun)x).Row == crtRow && ((PositionRun)x).Col == fieldColStart && ((PositionRun)x).ColEnd == fieldColEnd)) as PositionRun;

            if (run != null)
            {
                run.Text = crtText;
                run.Foreground = new SolidColorBrush(ToMediaColor(field.ForegroundColor));
                run.Background = new SolidColorBrush(ToMediaColor(field.BackgroungColor));
                run.Tag = field;
                return;
            }

            // find a container the same size or larger than this field (note: it may span several fields, but the first one always provides the full position and size)
            run = (PositionRun)this.Inlines.FirstOrDefault(x => (x is PositionRun && ((PositionRun)x).Row == crtRow && ((PositionRun)x).Col <= fieldColStart && (!(((PositionRun)x).ColEnd < fieldColEnd))));
            // When no single run covers the whole range, for example because the range spans parts
            // of two runs, the row is left unchanged.
            if (run == null)
            {
                // can happen when a prompt disappears for example
                return;
            }

            // in some cases, additional text boxes may be needed as extremities, or even joints between runs for this data box

            PositionRun preText = null, curText, postText = null;

            // A container over columns 1 to 80 and a field at 10 to 15 yield a blank run over 1 to
            // 9, the field run over 10 to 15 and a blank run over 16 to 80. Any text the container
            // showed outside the field is replaced by blanks.
            if (run.Col < fieldColStart)
            {
                preText = new PositionRun(crtRow, run.Col, fieldColStart - 1, new string(FILL, fieldColStart - run.Col)) { Tag = field };
                preText.MouseDown += Inline_MouseDown;
                preText.MouseMove += Inline_MouseMove;
                preText.MouseUp += Inline_MouseUp;
            }

            curText = new PositionRun(crtRow, fieldColStart, fieldColEnd, crtText)
            {
                Foreground = new SolidColorBrush(ToMediaColor(field.ForegroundColor)),
                Background = new SolidColorBrush(ToMediaColor(field.BackgroungColor)),
                Tag = field
            };
            curText.MouseDown += Inline_MouseDown;
            curText.MouseMove += Inline_MouseMove;
            curText.MouseUp += Inline_MouseUp;

            if (run.ColEnd > field.ColEnd)
            {
                postText = new PositionRun(crtRow, fieldColEnd + 1, run.ColEnd, new string(FILL, run.ColEnd - fieldColEnd)) { Tag = field };
                postText.MouseDown += Inline_MouseDown;
                postText.MouseMove += Inline_MouseMove;
                postText.MouseUp += Inline_MouseUp;
            }

            // insert before to avoid a catch when doing InsertAfter alongside the Remove call
            if (preText != null)
            {
                this.Inlines.InsertBefore(run, preText);
            }

            // Each new run is inserted before the container in turn, and the container is then
            // removed, which leaves the pre, field and post runs in its place and in order.
            this.Inlines.InsertBefore(run, curText);

            if (postText != null)
            {
                this.Inlines.InsertBefore(run, postText);
            }
            
            this.Inlines.Remove(run);
        }

        class PositionRun : Run
        {
            /// <summary>
            /// Row is 1-based; Col and ColEnd are the inclusive 1-based columns the run occupies.
            /// </summary>
            public int Row { get; set; }

            public int Col { get; set; }

            public int ColEnd { get; private set; }

            public PositionRun(int row, int col, int colEnd, string text) : base(text)
            {
                Row = row;
                Col = col;
                ColEnd = colEnd;
            }
        }

        /// <summary>
        /// When false, the run mouse handlers return at once, so presses on runs produce no
        /// highlight, no selection and no field event.
        /// </summary>
        public bool EnableSelection { get; set; } = true;

        /// <summary>
        /// True once a drag has moved off its starting cell, and it stays true until the next press
        /// starts a new selection.
        /// </summary>
        public bool HasSelection => selectionVisual != null;

        public CursorPosition SelectionStart => selectionStart;

        public CursorPosition SelectionEnd => selectionEnd;

        // converted to Media.Color from the field attributes
        private static Color ToMediaColor(int argb) => Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)(argb >> 0));

        // the highlight produced by text selection or by coding activities (e.g. CheckField)
        private void Highlight(Inline element, bool clear = false)
        {
            if (element != null)
            {
                // Highlighting replaces the run's own background brush, so after clearing the run
                // has no background of its own rather than its field color.
                element.Background = clear ? null : selectionBrush;
            }
        }

        public void Highlight(TerminalField field, bool clearPreviousHighlight = true)
        {
            // Highlighted runs are found by reference comparison with selectionBrush, so only runs
            // painted by the highlight are cleared.
            if (clearPreviousHighlight)
            {
                // Clearing sets Background to null on every run that has the selection highlight;
                // the runs' own field backgrounds stay.
                foreach (var element in Inlines.Where(x => x is PositionRun && ((PositionRun)x).Background == selectionBrush))
                {
                    Highlight(element, true);
                }
            }
            if (field == null)
            {
                return;
            }
            // A one-row field is highlighted only if one run has exactly its columns, so a run
            // widened during bulk layout is not matched.
            if (field.RowStart == field.RowEnd)
            {
                // single-cell field
                var oneCell = (PositionRun)Inlines.FirstOrDefault(x => x is PositionRun &&
                                 ((PositionRun)x).Row == field.RowStart &&
                                 ((PositionRun)x).Col == field.ColStart &&
                                 ((PositionRun)x).ColEnd == field.ColEnd);
                Highlight(oneCell);
                return;
            }

            // multiple cells, spanning multiple rows (never occurs that they're offset relative to the page but stay within the page)
            var topRow = (PositionRun)Inlines.FirstOrDefault(x => x is PositionRun &&
                             ((PositionRun)x).Row == field.RowStart &&
                             ((PositionRun)x).Col == field.ColStart);
            // For multi-row fields, three kinds of run are highlighted: the first row's run
            // starting at ColStart, every run on the rows in between, and the last row's run
            // ending at ColEnd. A lookup with no match passes null, which is ignored.
            Highlight(topRow);

            foreach (var bandRow in Inlines.Where(x => x is PositionRun &&
                         ((PositionRun)x).Row > field.RowStart &&
                         ((PositionRun)x).Row < field.RowEnd))
            {
                Highlight(bandRow);
            }

            var bottomRow = (PositionRun)Inlines.FirstOrDefault(x => x is PositionRun &&
                                                ((PositionRun)x).Row == field.RowEnd &&
                                                ((PositionRun)x).ColEnd == field.ColEnd);
            Highlight(bottomRow);
        }

        private void Inline_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Runs of a blank grid have no Tag, so the event may carry a null field.
            if (!EnableSelection)
                return;
            // send field information to the consumer only if it's not a selection operation (non-highlight area)
            var field = (TerminalField)((Inline)sender).Tag;

            // The position is clamped to the grid, so presses at the edges still map to a valid
            // cell.
            var position = PointToPosition(e.GetPosition(this));

            // if the user right-clicks a selection and one exists, don't empty the field (e.g. user wants to copy the selection); otherwise do it
            if (e.ChangedButton == MouseButton.Right && HasSelection && IsInSelectedArea(position))
            {
                // Reporting a null field keeps the consumer from acting on a field and leaves the
                // existing selection in place.
                field = null;
            }
            else
            {
                Highlight(field);

                // start an empty selection. If the consumer takes action for which it's not needed, the empty selection will be cleared immediately
                StartSelection(e.GetPosition(this));

                ((Inline)sender).CaptureMouse();
            }

            // call function to let the consumer know (e.g. to execute GetField, set value, etc)
            RaiseTerminalFieldMouseDown(field, e.ChangedButton);
        }

        /// <summary>
        /// Inclusive rectangle test over the selection's row and column ranges; it gives the same
        /// answer whichever way the drag went.
        /// </summary>
        private bool IsInSelectedArea(CursorPosition position)
        {
            if (position.Row > Math.Max(SelectionStart.Row, SelectionEnd.Row))
                return false;

            if (position.Row < Math.Min(SelectionStart.Row, SelectionEnd.Row))
                return false;

            if (position.Column > Math.Max(SelectionStart.Column, SelectionEnd.Column))
                return false;

            if (position.Column < Math.Min(SelectionStart.Column, SelectionEnd.Column))
                return false;

            return true;
        }

        private void Inline_MouseMove(object sender, MouseEventArgs e)
        {
            if (!EnableSelection)
                return;
            // start selection operation
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Only drags with the left button held extend the selection.
                ContinueSelection(e.GetPosition(this));
            }
        }

        private void Inline_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // EndSelection records the end point only while a selection is visible.
            if (!EnableSelection)
                return;
            ((Inline)sender).ReleaseMouseCapture();

            // end selection operation
            EndSelection(e.GetPosition(this));
        }

        private void RaiseTerminalFieldMouseDown(TerminalField field, MouseButton button)
        {
            var arg = new TerminalFieldMouseDownEventArgs(TerminalFieldMouseDownEvent, field, button);
            this.RaiseEvent(arg);
        }

        private CursorPosition PointToPosition(Point pt)
        {
            // Converts a point to a 1-based cell and clamps it to the grid: with a 10-pixel cell
            // width, X = 95 gives column 10, and a negative X gives column 1.
            var row = 1 + (int)Math.Floor(pt.Y / _charCellSize.Height);
            var column = 1 + (int)Math.Floor(pt.X / _charCellSize.Width);

            if (row < 1)
            {
                row = 1;
            }
            if (row > Rows)
            {
                row = Rows;
            }
            if (column < 1)
            {
                column = 1;
            }
            if (column > Columns)
            {
                column = Columns;
            }

            return new CursorPosition(row, column);
        }

        private void DrawSelection()
        {
            // The visual is created and added once per selection; later calls redraw its content
            // in place.
            if (selectionVisual == null)
            {
                selectionVisual = new DrawingVisual();
                _children.Add(selectionVisual);
            }

            // The corners are normalised, so dragging up or left still draws a positive rectangle
            // that covers both end cells inclusively.
            var topLeft = new CursorPosition(Math.Min(selectionStart.Row, selectionEnd.Row), Math.Min(selectionStart.Column, selectionEnd.Column));
            var bottomRight = new CursorPosition(Math.Max(selectionStart.Row, selectionEnd.Row), Math.Max(selectionStart.Column, selectionEnd.Column));
            var start = new Point((topLeft.Column - 1) * _charCellSize.Width, (topLeft.Row - 1) * _charCellSize.Height);
            var end = new Point(bottomRight.Column * _charCellSize.Width, bottomRight.Row * _charCellSize.Height);

            DrawingContext dc = selectionVisual.RenderOpen();

            dc.DrawRectangle(new SolidColorBrush(), new Pen(), new Rect(new Size(this.Width, this.Height)));
            dc.DrawRectangle(selectionBrush, new Pen(selectionBrush, 1), new Rect(start, end));

            dc.Close();
        }

        private void StartSelection(Point pt)
        {
            // A press discards the previous selection drawing. Start and end then begin on the
            // same cell, so nothing is drawn until the pointer changes cell.
            if (selectionVisual != null)
            {
                _children.Remove(selectionVisual);
                selectionVisual = null;
            }
            // Both corners reference the same new object. ContinueSelection assigns a new object
            // to selectionEnd rather than editing it, so the start stays put.
            selectionStart = selectionEnd = PointToPosition(pt);
        }

        private void ContinueSelection(Point pt)
        {
            selectionEnd = PointToPosition(pt);
            var doSelect = selectionVisual != null;
            if (!doSelect)
            {
                // The first move onto a different cell turns the press into a selection: consumers
                // get a null-field event and any field highlight is cleared.
                if (selectionStart.Row != selectionEnd.Row || selectionStart.Column != selectionEnd.Column)
                {
                    doSelect = true;
                    RaiseTerminalFieldMouseDown(null, MouseButton.Left);
                    Highlight((TerminalField)null, true);
                }
            }
            if (doSelect)
            {
                DrawSelection();
            }
        }

        private void EndSelection(Point pt)
        {
            // The end point is stored but not redrawn here, so the rectangle keeps showing the
            // extent of the last move.
            if (selectionVisual != null)
            {
                selectionEnd = PointToPosition(pt);
            }
        }
    }
}
