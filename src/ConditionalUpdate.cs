/*
 * Pairs a condition over two ValidatableItems and a DataBundle with what to apply when that
 * condition holds: a single value, a list of options, or actions on an item. ActionType records
 * which constructor was used. Only the matching property is set, and the others keep their default
 * values.
 */
namespace XmlVifEditor
{
    using System;
    using System.Collections.Generic;

    public class ConditionalUpdate<T>
    {
        public ConditionalUpdate(Func<ValidatableItem, ValidatableItem, DataBundle, bool> condition, T value)
        {
            this.Condition = condition;
            this.Value = value;
            this.ActionType = ConditionalType.Value;
        }

        /// <summary>
        /// Passing exactly one T binds to the Value constructor, because C# prefers an overload in
        /// normal form over a params expansion. Two or more values, or an explicit array, give
        /// Options.
        /// </summary>
        public ConditionalUpdate(Func<ValidatableItem, ValidatableItem, DataBundle, bool> condition, params T[] options)
        {
            this.Condition = condition;
            this.Options = new List<T>(options);
            this.ActionType = ConditionalType.Options;
        }

        public ConditionalUpdate(Func<ValidatableItem, ValidatableItem, DataBundle, bool> condition, Action<ValidatableItem> action)
        {
            this.Condition = condition;
            this.Actions = new List<Action<ValidatableItem>>() { action };
            this.ActionType = ConditionalType.Action;
        }

        /// <summary>
        /// Both action constructors produce ActionType Action, so consumers read Actions either
        /// way.
        /// </summary>
        public ConditionalUpdate(Func<ValidatableItem, ValidatableItem, DataBundle, bool> condition, params Action<ValidatableItem>[] actions)
        {
            this.Condition = condition;
            this.Actions = new List<Action<ValidatableItem>>(actions);
            this.ActionType = ConditionalType.Action;
        }

        public Func<ValidatableItem, ValidatableItem, DataBundle, bool> Condition { get; }
        public T Value { get; }
        public List<T> Options { get; }
        public ConditionalType ActionType { get; }
        public List<Action<ValidatableItem>> Actions { get; }
    }
}
