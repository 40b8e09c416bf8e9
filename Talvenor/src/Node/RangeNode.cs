/*
 * A numeric node bounded by a minimum and a maximum. Construction requires the value, the bounds
 * and any step to share one type, and the value to lie within the bounds; otherwise it throws
 * TalvenorValidationException. Later changes are clamped into range rather than rejected. All
 * comparisons go through AsDecimal, so int, float and bool ranges are compared on one decimal
 * scale.
 */
using Talvenor.Value;
using Talvenor.Common;

namespace Talvenor.Node
{
    public class RangeNode : TalvenorNode
    {
        /// <summary>
        /// Internal switch; when false, changes are stored as given, even outside the range.
        /// </summary>
        internal bool ValidationEnabled = true;

        public RangeNode(string name, ITalvenorValue initialValue, ITalvenorValue minimumValue, ITalvenorValue maximumValue, ITalvenorValue step = null, TalvenorUnit unit = TalvenorUnit.None, NodeKind kind = NodeKind.Normal, bool isReadOnly = false, IThing thing = null)
            : base(name, initialValue, NodeType.Range, kind, unit, isReadOnly, thing)
        {
            // Null bounds throw before any type check runs.
            MaximumValue = maximumValue ?? throw new System.ArgumentNullException(nameof(maximumValue));
            MinimumValue = minimumValue ?? throw new System.ArgumentNullException(nameof(minimumValue));

            if (Value.Type != minimumValue.Type)
            {
                throw new TalvenorValidationException("Unable to create RangeNode, mismatch in value and minimum value type");
            }

            if (MinimumValue.Type != MaximumValue.Type)
            {
                throw new TalvenorValidationException("Unable to create RangeNode, mismatch in maximum and minimum value type");
            }

            if (step != null && step.Type != Value.Type)
            {
                throw new TalvenorValidationException("Unable to create RangeNode, mismatch between step and value types");
            }

            // An empty initial value skips the bounds check, and a minimum equal to the maximum is
            // allowed.
            ValidateParameters(Value, MinimumValue, MaximumValue);

            // Without a step, the node keeps an empty value of its own type, so Step is never
            // null.
            Step = step ?? NullValue.Create(Value.Type);
        }

        /// <summary>
        /// Example with min 0 and max 100: 150 becomes the maximum value object, -5 becomes the
        /// minimum, and 42 stays. An empty value passes through unchanged.
        /// </summary>
        private ITalvenorValue ValidateValue(ITalvenorValue value)
        {
            if (!value.HasValue)
            {
                return value;
            }

            if (value.AsDecimal() > MaximumValue.AsDecimal())
            {
                return MaximumValue;
            }

            if (value.AsDecimal() < MinimumValue.AsDecimal())
            {
                return MinimumValue;
            }

            return value;
        }

        protected override void SetValueInternal(ITalvenorValue value)
        {
            if (!ValidationEnabled)
            {
                base.SetValueInternal(value);
                return;
            }
            

            // The clamped value is what gets stored, while the event argument built in
            // TalvenorNode.SetValue still holds the caller's unclamped value.
            base.SetValueInternal(ValidateValue(value));
        }

        private void ValidateParameters(ITalvenorValue value, ITalvenorValue min, ITalvenorValue max)
        {
            if (min.AsDecimal() > max.AsDecimal())
            {
                throw new TalvenorValidationException($"Range node: min > max, min = {min}, max = {max}, node = {Name}");
                
            }

            if (value.HasValue)
            {
                if (value.AsDecimal() < min.AsDecimal())
                {
                    throw new TalvenorValidationException($"Range node: value < min, value = {value}, min = {min}, node = {Name}");
                }

                if (value.AsDecimal() > max.AsDecimal())
                {
                    throw new TalvenorValidationException($"Range node: value > max, value = {value}, max = {max}, node = {Name}");
                }
            }
        }

        public ITalvenorValue MaximumValue { get; private set; }
        public ITalvenorValue MinimumValue { get; private set; }
        public ITalvenorValue Step { get; private set; }
    }
}
