using System.Activities;
using UiPath.Terminal.Data;
using Resources = UiPath.Terminal.Activities.Properties.UiPath_Terminal_Activities;

namespace UiPath.Terminal.Activities
{
    /// <summary>
    /// A step that finds its field as a person would: by the label before it, the text after it,
    /// and which of the fields so described it is.
    /// </summary>
    public abstract class HumanCriteriaActivity<T> : TerminalActivity<T>
    {
        [LocalizedCategory("Field")]
        [LocalizedDisplayName(nameof(Resources.LabeledByDisplayName))]
        public InArgument<string> LabeledBy { get; set; }

        [LocalizedCategory("Field")]
        [LocalizedDisplayName(nameof(Resources.FollowedByDisplayName))]
        public InArgument<string> FollowedBy { get; set; }

        [LocalizedCategory("Field")]
        [LocalizedDisplayName(nameof(Resources.IndexDisplayName))]
        public InArgument<int> Index { get; set; }

        /// <summary>
        /// An unset label or following text does not narrow the search, nor does an index below 1.
        /// </summary>
        protected TerminalField GetFieldCriteria(AsyncCodeActivityContext context)
        {
            return new TerminalField()
            {
                LabeledBy = LabeledBy.Get(context),
                FollowedBy = FollowedBy.Get(context),
                Index = Index.Get(context)
            };
        }
    }
}
