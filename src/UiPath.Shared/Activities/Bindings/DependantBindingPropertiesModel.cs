namespace UiPath.Shared.Activities.Bindings
{
    /// <summary>
    /// Serialization model for connection mapping spec 
    /// </summary>
    public class DependantBindingPropertiesModel
    {
        /// <summary>
        /// Both values are stored unchecked, nulls included, and cannot change after construction.
        /// </summary>
        public DependantBindingPropertiesModel(string dependantProperty, string property)
        {
            this.DependantProperty = dependantProperty;
            this.Property = property;
        }

        /// <summary>
        /// source 
        /// </summary>
        public string DependantProperty { get; }

        /// <summary>
        /// target
        /// </summary>
        public string Property { get; }
    }
}
