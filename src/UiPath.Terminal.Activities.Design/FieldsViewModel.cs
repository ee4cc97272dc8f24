/*
 * Holds the terminal fields a designer view binds to, with editable fields listed first and each
 * group ordered by index. SetFields replaces the whole collection and raises a change notification
 * for Fields. UpdateField finds the field with the same row and column bounds and copies the new
 * text into it. Clear empties the current collection in place.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UiPath.Terminal.Data;

namespace UiPath.Terminal.Activities.Design
{
    public class FieldsViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<TerminalField> Fields { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void Clear()
        {
            if (Fields != null)
            {
                Fields.Clear();
            }
        }

        public void SetFields(ICollection<TerminalField> fields)
        {
            // Example: editable fields with indexes 5 and 2 and a read-only field with index 1
            // come out as 2, 5, 1.
            Fields = new ObservableCollection<TerminalField>(fields.OrderBy(field => field.Editable? 0: 1).ThenBy(field => field.Index));
            OnPropertyChanged("Fields");
        }

        /// <summary>
        /// Must run after SetFields, since Fields is null until then; a field with no matching
        /// bounds is ignored.
        /// </summary>
        public void UpdateField(TerminalField field)
        {
            var currentField = Fields.FirstOrDefault(x => x.RowStart == field.RowStart &&
              x.ColStart == field.ColStart &&
              x.RowEnd == field.RowEnd &&
              x.ColEnd == field.ColEnd);

            if (currentField != null)
            {
                var index = Fields.IndexOf(currentField);

                currentField.Text = field.Text;

                // Inserting the same object and removing its old slot at index + 1 leaves the
                // order unchanged but raises collection change events, so bound views show the new
                // text.
                Fields.Insert(index, currentField);
                Fields.RemoveAt(index + 1);
            }
        }
    }
}
