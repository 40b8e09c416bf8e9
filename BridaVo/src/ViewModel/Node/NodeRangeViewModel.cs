using System;
using System.Globalization;
using Talvenor.Client.Node;
using Talvenor.Node;
using Talvenor.Value;
using Talvenor.Value.SimpleTypes;
using BridaVo.Services;

namespace BridaVo.ViewModel.Node
{
    /// <summary>
    /// A numeric node with limits and a step, shown as a slider. A value set from the view is
    /// snapped to the step, kept within the limits and sent to the node.
    /// </summary>
    internal class NodeRangeViewModel : NodeBaseViewModel
    {
        private readonly ClientNode _node;
        private readonly TalvenorType _valueType;
        private readonly UnitStringProvider _unitStringProvider = new UnitStringProvider();
        private double _value;

        public NodeRangeViewModel(ClientNode node, IThing thing, NodeIconProvider nodeIconProvider)
            : base(node, thing, nodeIconProvider)
        {
            _node = node;
            // The node must wrap a RangeNode; any other node type makes this cast throw.
            var rangeNode = (RangeNode) node.BaseNode;
            _valueType = rangeNode.MinimumValue.Type;

            MinValue = rangeNode.MinimumValue.AsDouble();
            MaxValue = rangeNode.MaximumValue.AsDouble();
            // Without a step, an integer node moves by one and a float node freely.
            Step = rangeNode.Step.HasValue ? rangeNode.Step.AsDouble() : (_valueType == TalvenorType.Int ? 1 : 0);

            UpdateUiValue(node.Value);
        }

        public double MinValue { get; }

        public double MaxValue { get; }

        public double Step { get; }

        protected override void UpdateValueInternal(ITalvenorValue newValue)
        {
            UpdateUiValue(newValue);
        }

        private void UpdateUiValue(ITalvenorValue value)
        {
            // An empty value leaves the last shown position in place.
            if (!value.HasValue)
            {
                return;
            }

            _value = value.AsDouble();
            RaisePropertyChanged(nameof(Value));
            RaisePropertyChanged(nameof(ValueStr));
        }

        public double Value
        {
            get => _value;
            set
            {
                // A binding writes the shown value back when it attaches; that must send nothing,
                // even when the node's value is off the step.
                if (value == _value)
                {
                    return;
                }

                var snapped = Snap(value);
                if (snapped == _value)
                {
                    return;
                }

                _value = snapped;
                _node.SetValue(CreateValue(snapped));
                RaisePropertyChanged(nameof(Value));
                RaisePropertyChanged(nameof(ValueStr));
            }
        }

        private double Snap(double value)
        {
            if (Step > 0)
            {
                value = MinValue + Math.Round((value - MinValue) / Step) * Step;
            }

            return Math.Max(MinValue, Math.Min(MaxValue, value));
        }

        private ITalvenorValue CreateValue(double value)
        {
            if (_valueType == TalvenorType.Int)
            {
                return TalvenorInt.Create((int) Math.Round(value));
            }

            return TalvenorFloat.Create((float) value);
        }

        public override string ValueStr
        {
            get
            {
                if (!_node.Value.HasValue)
                {
                    return "-";
                }

                string unit = _unitStringProvider.GetUnitString(_node.UnitType);
                string number = _valueType == TalvenorType.Int
                    ? ((int) Math.Round(_value)).ToString(CultureInfo.InvariantCulture)
                    : _value.ToString("F", CultureInfo.InvariantCulture);

                return string.IsNullOrEmpty(unit) ? number : number + " " + unit;
            }
        }
    }
}
