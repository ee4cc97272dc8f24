/*
 * Base class for terminal activities that address the screen by row and column. It adds the two
 * required position arguments and turns them into lookup criteria. Subclasses call
 * GetFieldCriteria in GetAsyncWork before starting their task, because argument values can only be
 * read from the context on the workflow thread.
 */
using System;
using System.Activities;
using UiPath.Terminal.Activities;
using UiPath.Terminal.Data;

namespace UiPath.Terminal.Advanced
{
    using Properties = UiPath.Terminal.Activities.Properties;
    namespace Activities
    {
        public abstract class RawCoordinatesActivity<T> : TerminalActivity<T>
        {
            [LocalizedCategory(nameof(Properties.UiPath_Terminal_Activities.Position))]
            [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.RowDisplayName))]
            [RequiredArgument]
            public InArgument<int> Row { get; set; }

            [LocalizedCategory(nameof(Properties.UiPath_Terminal_Activities.Position))]
            [LocalizedDisplayName(nameof(Properties.UiPath_Terminal_Activities.ColumnDisplayName))]
            [RequiredArgument]
            public InArgument<int> Column { get; set; }

            /// <summary>
            /// Builds criteria that carry only the start row and column. Label and follower are
            /// null and the index is TerminalField.InvalidIndex, so position is the only criterion
            /// set.
            /// </summary>
            protected TerminalField GetFieldCriteria(AsyncCodeActivityContext context)
            {
                return new TerminalField()
                {
                    FollowedBy =  null,
                    LabeledBy =  null,
                    Index = TerminalField.InvalidIndex,
                    RowStart = Row.Get(context),
                    ColStart = Column.Get(context)
                };
            }
        }
    }
}
