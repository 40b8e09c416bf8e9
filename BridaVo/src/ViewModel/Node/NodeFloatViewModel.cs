/*
 * Formats a numeric node as a float followed by its unit. The text is computed from the node's
 * current value on every read, so an update only needs to raise ValueStr.
 */
using System.Globalization;
using Talvenor.Client.Node;
using Talvenor.Node;
using Talvenor.Value;
using BridaVo.Services;

namespace BridaVo.ViewModel.Node
{
    internal class NodeFloatViewModel : NodeBaseViewModel
    {
        private readonly ITalvenorNode _node;
        private TalvenorUnit _unit;
        private readonly UnitStringProvider _unitStringProvider = new UnitStringProvider();

        public NodeFloatViewModel(ClientNode node, IThing thing, NodeIconProvider nodeIconProvider)
            : base(node, thing, nodeIconProvider)
        {
            _node = node;
            Unit = node.UnitType;
        }

        public TalvenorUnit Unit
        {
            get => _unit;
            set
            {
                _unit = value;
                // ValueStr depends on the unit as well, so it is re-raised whenever Unit changes.
                RaisePropertyChanged(nameof(Unit));
                RaisePropertyChanged(nameof(ValueStr));
            }
        }

        protected override void UpdateValueInternal(ITalvenorValue newValue)
        {
            RaisePropertyChanged("ValueStr");
        }

        public override string ValueStr
        {
            get
            {
                var value = _node.Value;
                if (!value.HasValue)
                {
                    return "-";
                }

                float val = value.AsNumeric<float>();
                string unit = _unitStringProvider.GetUnitString(_unit);

                // Only an exact empty string takes this branch, which uses the current culture:
                // for 3.14159 the "F" format gives two decimals, "3.14", or "3,14" under a comma
                // culture.
                if (unit == string.Empty)
                {
                    return val.ToString("F");
                }

                // With a unit, the number always uses a period as its decimal separator and is
                // followed by a space and the unit text.
                return val.ToString("F", CultureInfo.InvariantCulture) + " " + unit;
            }
        }
    }
}
