/*
 * Displays an integer node with its unit, reading the node's current value each time ValueStr is
 * read, so the constructor and updates only need to raise ValueStr. The Value property holds a
 * separate integer that is never read from or written to the node.
 */
using System.Globalization;
using Talvenor.Client.Node;
using Talvenor.Node;
using Talvenor.Value;
using BridaVo.Services;

namespace BridaVo.ViewModel.Node
{
    internal class NodeIntViewModel : NodeBaseViewModel
    {
        private readonly ITalvenorNode _node;
        private int _value;
        private readonly UnitStringProvider _unitStringProvider = new UnitStringProvider();

        public NodeIntViewModel(ClientNode node, IThing thing, NodeIconProvider nodeIconProvider)
            : base(node, thing, nodeIconProvider)
        {
            _node = node;
            UpdateValueStr();
        }

        protected override void UpdateValueInternal(ITalvenorValue newValue)
        {
            UpdateValueStr();
        }

        private void UpdateValueStr()
        {
            RaisePropertyChanged(nameof(ValueStr));
        }

        public int Value
        {
            get => _value;
            set => Set(ref _value, value);
        }

        public override string ValueStr
        {
            get
            {
                ITalvenorValue value = _node.Value;
                if (!value.HasValue)
                {
                    return "-";
                }

                int v = value.AsNumeric<int>();
                string unit = _unitStringProvider.GetUnitString(_node.UnitType);

                // A null or empty unit gives plain digits in the current culture. Otherwise the
                // invariant-culture number is followed by a space and the unit, so 42 with unit
                // text "s" shows as "42 s".
                if (string.IsNullOrEmpty(unit))
                {
                    return v.ToString();
                }

                return v.ToString(CultureInfo.InvariantCulture) + " " + unit;
            }
        }
    }
}
