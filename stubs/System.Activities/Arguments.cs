// Plain stand-in for the workflow engine (System.Activities): arguments, variables, locations and
// the expressions that give them values. Each member has the declaring type and signature of the
// real API, since the activities are compiled against the real reference assembly.
using System.Activities.Expressions;
using System.Linq.Expressions;

namespace System.Activities
{
    /// <summary>
    /// Only In and Out exist in this stub; the real enum also has InOut.
    /// </summary>
    public enum ArgumentDirection { In, Out }

    public abstract class Location
    {
        public abstract Type LocationType { get; }
        public object Value { get => ValueCore; set => ValueCore = value; }
        protected abstract object ValueCore { get; set; }
    }

    public class Location<T> : Location
    {
        public override Type LocationType => typeof(T);
        public virtual T Value { get; set; }
        protected override object ValueCore { get => Value; set => Value = (T)value; }
    }

    public abstract class LocationReference
    {
        public string Name => NameCore;
        public Type Type => TypeCore;
        protected abstract string NameCore { get; }
        protected abstract Type TypeCore { get; }
        public abstract Location GetLocation(ActivityContext context);
    }

    public abstract class Variable : LocationReference
    {
        internal Variable()
        {
        }

        public new string Name { get; set; }
        protected override string NameCore => Name;
        internal abstract Location CreateLocation(ActivityContext context);
        public override Location GetLocation(ActivityContext context) => context.Instance.FindLocation(this);
    }

    public sealed class Variable<T> : Variable
    {
        public Variable()
        {
        }

        public Variable(string name) => Name = name;

        protected override Type TypeCore => typeof(T);
        internal override Location CreateLocation(ActivityContext context) => new Location<T>();
        public new T Get(ActivityContext context) => ((Location<T>)GetLocation(context)).Value;
        public void Set(ActivityContext context, T value) => ((Location<T>)GetLocation(context)).Value = value;
    }

    public abstract class DelegateArgument : LocationReference
    {
        internal DelegateArgument()
        {
        }

        public new string Name { get; set; }
        protected override string NameCore => Name;
        public override Location GetLocation(ActivityContext context) => context.Instance.FindLocation(this);
    }

    public abstract class DelegateInArgument : DelegateArgument
    {
        internal DelegateInArgument()
        {
        }
    }

    public sealed class DelegateInArgument<T> : DelegateInArgument
    {
        public DelegateInArgument()
        {
        }

        public DelegateInArgument(string name) => Name = name;

        protected override Type TypeCore => typeof(T);
    }

    public abstract class Argument
    {
        internal Argument()
        {
        }

        public Type ArgumentType { get; internal set; }
        public ArgumentDirection Direction { get; internal set; }
        public ActivityWithResult Expression { get => ExpressionCore; set => ExpressionCore = value; }
        internal abstract ActivityWithResult ExpressionCore { get; set; }

        /// <summary>
        /// The location this argument has in the running activity: an In argument's value, or where
        /// an Out argument writes.
        /// </summary>
        internal abstract Location CreateLocation(ActivityContext context);
    }

    public abstract class InArgument : Argument
    {
        internal InArgument() => Direction = ArgumentDirection.In;
    }

    public sealed class InArgument<T> : InArgument
    {
        public InArgument() => ArgumentType = typeof(T);
        public InArgument(T constValue) : this() => Expression = new Literal<T> { Value = constValue };
        public InArgument(Variable variable) : this() => Expression = new VariableValue<T>(variable);
        public InArgument(Expression<Func<ActivityContext, T>> expression) : this() => Expression = new LambdaValue<T>(expression);

        public new Activity<T> Expression { get; set; }
        internal override ActivityWithResult ExpressionCore { get => Expression; set => Expression = (Activity<T>)value; }
        internal override Location CreateLocation(ActivityContext context) => new Location<T> { Value = Expression == null ? default : Expression.Evaluate(context) };
        public new T Get(ActivityContext context) => ((Location<T>)context.Instance.ArgumentLocation(this, context)).Value;
        public void Set(ActivityContext context, T value) => ((Location<T>)context.Instance.ArgumentLocation(this, context)).Value = value;

        public static implicit operator InArgument<T>(T constValue) => new InArgument<T>(constValue);
        public static implicit operator InArgument<T>(Variable variable) => new InArgument<T>(variable);
    }

    public abstract class OutArgument : Argument
    {
        internal OutArgument() => Direction = ArgumentDirection.Out;
    }

    public sealed class OutArgument<T> : OutArgument
    {
        public OutArgument() => ArgumentType = typeof(T);
        public OutArgument(Variable variable) : this() => Expression = new VariableReference<T>(variable);

        public new Activity<Location<T>> Expression { get; set; }
        internal override ActivityWithResult ExpressionCore { get => Expression; set => Expression = (Activity<Location<T>>)value; }
        internal override Location CreateLocation(ActivityContext context) => Expression == null ? new Location<T>() : Expression.Evaluate(context);
        public void Set(ActivityContext context, T value) => ((Location<T>)context.Instance.ArgumentLocation(this, context)).Value = value;

        public static implicit operator OutArgument<T>(Variable variable) => new OutArgument<T>(variable);
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredArgumentAttribute : Attribute
    {
    }
}

namespace System.Activities.Expressions
{
    public sealed class Literal<T> : CodeActivity<T>
    {
        public T Value { get; set; }
        protected override T Execute(CodeActivityContext context) => Value;
        public override string ToString() => Value?.ToString() ?? "null";
    }

    public sealed class VariableValue<T> : CodeActivity<T>
    {
        public VariableValue(Variable variable) => Variable = variable;
        public Variable Variable { get; set; }
        protected override T Execute(CodeActivityContext context) => (T)Variable.GetLocation(context).Value;
    }

    public sealed class VariableReference<T> : CodeActivity<Location<T>>
    {
        public VariableReference(Variable variable) => Variable = variable;
        public Variable Variable { get; set; }
        protected override Location<T> Execute(CodeActivityContext context) => (Location<T>)Variable.GetLocation(context);
    }

    public sealed class LambdaValue<TResult> : CodeActivity<TResult>
    {
        private readonly Func<ActivityContext, TResult> _compiled;

        public LambdaValue(Expression<Func<ActivityContext, TResult>> lambdaValue)
        {
            LambdaExpression = lambdaValue;
            _compiled = lambdaValue.Compile();
        }

        public Expression<Func<ActivityContext, TResult>> LambdaExpression { get; }
        protected override TResult Execute(CodeActivityContext context) => _compiled(context);
    }
}
