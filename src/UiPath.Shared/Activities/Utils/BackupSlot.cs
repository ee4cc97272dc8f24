/*
 * Parks and restores groups of properties, one group for each value of an enum switch. Callers
 * first Register getter and setter delegates for each key, then call Update with each new switch
 * value. On a change, Update refills the incoming group from BackupValues if that group is empty.
 * It then copies the outgoing group's values into BackupValues, clears those fields by passing
 * null to each setter, and records the new key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Activities;

namespace UiPath.Shared.Activities.Utils
{
    [Serializable]
    public class BackupSlot<TSwitch> where TSwitch : struct, Enum
    {
        /// <summary>
        /// For each key, getters and setters are kept in matching order, so the nth saved value
        /// goes back through the nth setter. The third element reports whether any field in the
        /// group is set.
        /// </summary>
        private readonly Dictionary<TSwitch, (List<Func<object>> getters, List<Action<object>> setters, Func<bool> hasValue)> _fields = new();

        public Dictionary<TSwitch, List<object>> BackupValues { get; set; } = new();
        public TSwitch? StoredValue { get; set; } = null;

        /// <summary>
        /// Once a key is stored, both it and any different new key must be registered; otherwise
        /// the dictionary indexer throws KeyNotFoundException. Example: with A stored, Update(B)
        /// saves A's values under BackupValues[A], nulls A's fields and stores B.
        /// </summary>
        internal void Update(TSwitch newValue)
        {
            // no Variant is set yet to any input argument
            if (StoredValue == null)
            {
                // no update
                StoredValue = newValue;
            }

            // no change -> early return
            if (StoredValue.Value.Equals(newValue))
                return;

            SetValueFromBackup(newValue);

            // the new value is different -> generate a store
            var (getters,setters,_) =  _fields[StoredValue.Value];
            BackupValues[StoredValue.Value] = getters.Select(x => x()).ToList();
            
            foreach (var field in setters)
            {
                // The copy taken just above is what keeps these values recoverable after each
                // field is nulled here.
                field(null);
            }

            StoredValue = newValue;
        }

        void SetValueFromBackup(TSwitch newValue)
        {
            var (_, setters, hasValue) = _fields[newValue];
            // BackupValues has a public setter and may be null, so it is recreated empty before
            // the lookup.
            BackupValues ??= new();
            // A backup is applied only when the incoming group has nothing set, so values already
            // entered stay. Zip stops at the shorter of the two lists.
            if((BackupValues?.TryGetValue(newValue, out var backup)??false ) && !hasValue())
            {
                // if we have a backup, let's apply it...
                setters
                    .Zip(backup, (fieldSetter, backup) => { fieldSetter(backup); return true; })
                    .ToList(); //force enumeration
            }
        }


        /// <summary>
        /// An InArgument counts as set only when its Expression is non-null.
        /// </summary>
        static bool HasValue<T>(T arg) => arg is InArgument ia ? ia?.Expression != null : arg != null;
        static bool HasValue<T>(IEnumerable<T> arg) => arg != null && arg.Any();

        internal void Register<T>(TSwitch key, Func<T> getter, Action<T> setter)
        {
            _fields[key] = (
                new List<Func<object>> { () => getter() },
                new List<Action<object>> { a => setter((T)a) },
            () => HasValue(getter()));
        }

        internal void Register<T1,T2>(TSwitch key, Func<T1> getter1, Action<T1> setter1, Func<T2> getter2, Action<T2> setter2)
        {
            _fields[key] = (
                new List<Func<object>> { () => getter1(), () => getter2() },
                new List<Action<object>> { a => setter1((T1)a), a => setter2((T2)a) },
                () => HasValue(getter1()) || HasValue(getter2()));
        }

        internal void Register<T1,T2,T3>(TSwitch key, Func<T1> getter1, Action<T1> setter1, Func<T2> getter2, Action<T2> setter2, Func<T3> getter3, Action<T3> setter3)
        {
            _fields[key] = (
                new List<Func<object>> { () => getter1(), () => getter2(), () => getter3() },
                new List<Action<object>> { a => setter1((T1)a), a => setter2((T2)a), a => setter3((T3)a) },
                () => HasValue(getter1()) || HasValue(getter2()) || HasValue(getter3()));
        }

        internal void Register<T1,T2,T3,T4>(TSwitch key, Func<T1> getter1, Action<T1> setter1, Func<T2> getter2, Action<T2> setter2, Func<T3> getter3, Action<T3> setter3, Func<T4> getter4, Action<T4> setter4)
        {
            _fields[key] = (
                new List<Func<object>> { () => getter1(), () => getter2(), () => getter3(), () => getter4() },
                new List<Action<object>> { a => setter1((T1)a), a => setter2((T2)a), a => setter3((T3)a), a => setter4((T4)a) },
                () => HasValue(getter1()) || HasValue(getter2()) || HasValue(getter3()) || HasValue(getter4()));
        }

        /// <summary>
        /// The saved value is a new list, so later changes to the live collection do not alter the
        /// backup.
        /// </summary>
        internal void Register<T1>(TSwitch key, Func<IEnumerable<T1>> getter, Action<List<T1>> setter)
        {
            _fields[key] = (
                new List<Func<object>> { () => getter()?.Cast<T1>().ToList() },
                new List<Action<object>> { a => setter(a as List<T1>)},
                () => HasValue(getter()));
        }
    }
}
