/*
 * Base node holding a name, a typed value, a unit, a kind, a read-only flag and an owning thing,
 * with a NodeId derived from the thing's token and the name. Thing and NodeId each take one
 * non-null assignment and refuse any after it. SetValue guards the type and skips values equal to
 * the current one. Otherwise it stores through the overridable SetValueInternal, where subclasses
 * validate or clamp, and only then raises OnValueRequest.
 */
using System;
using Talvenor.Common;
using Talvenor.Value;
using Talvenor.Value.SimpleTypes;
using Talvenor.Helpers;

namespace Talvenor.Node
{
    public class TalvenorNode : ITalvenorNode
    {
        private NodeId _nodeId;
        private IThing _thing;

        /// <summary>
        /// Leaves all properties at their defaults; Value must be assigned before SetValue is
        /// called, because SetValue reads Value.Type.
        /// </summary>
        public TalvenorNode()
        {
        }

        protected TalvenorNode(string name, ITalvenorValue value, NodeType type, NodeKind kind, TalvenorUnit unit = TalvenorUnit.None, bool isReadOnly = false, IThing thing = null)
        {
            Name = name;
            Value = value;
            UnitType = unit;

            Kind = kind;
            Thing = thing;
            Type = type;

            IsReadOnly = isReadOnly;

            // With no thing, NodeId stays null until SetThing supplies one.
            UpdateId();
        }

        public TalvenorNode(string name, ITalvenorValue value, TalvenorUnit unit = TalvenorUnit.None, bool isReadOnly = false, NodeKind kind = NodeKind.Normal, IThing thing = null)
            : this(name, value, NodeType.BasicValue, kind, unit, isReadOnly, thing)
        {
        }    

        public void SetThing(IThing thing)
        {
            // Checked here, ahead of the setter's own check, so the error message names the node.
            if (Thing != null)
            {
                throw new InvalidOperationException("Device for node " + Name + " is already set");
            }

            Thing = thing;
            UpdateId();
        }

        /// <summary>
        /// Renaming after the thing is set does not rebuild NodeId.
        /// </summary>
        public string Name { get; set; }
        public ITalvenorValue Value { get; set; }
        public TalvenorUnit UnitType { get; set; }

        public IThing Thing
        {
            get => _thing;
            set
            {
                // Once set, any further assignment throws, even of null or of the same object.
                if (_thing != null)
                {
                    throw new InvalidOperationException();
                }

                _thing = value;
            }
        }

        public NodeId NodeId
        {
            get => _nodeId;
            set
            {
                if (_nodeId != null)
                {
                    throw new InvalidOperationException();
                }

                _nodeId = value;
            }
        }

        public NodeType Type { get; set; }

        public bool IsReadOnly { get; set; }

        public NodeKind Kind { get; set; }

        public event EventHandler<ValueChangeRequestEventArgs> OnValueRequest;

        public void SetValue(ITalvenorValue value)
        {
            if (Value.Type != value.Type)
            {
                throw new InvalidOperationException($"Cannot assign {value.Type} to {Value.Type}");
            }

            // An equal value returns early, so neither SetValueInternal nor the event runs.
            if (Value.IsEqualTo(value))
            {
                return;
            }
            
            SetValueInternal(value);
            // The event carries the argument as passed, which for a clamping subclass can differ
            // from the stored Value.
            OnValueRequest.SafeRaiseEvent(this, new ValueChangeRequestEventArgs(this, value));
        }

        public void Set<TValue>(TValue value)
        {
            if (value is ITalvenorValue talvenorValue)
            {
                SetValue(talvenorValue);
                return;
            }

            // Framework values such as int or float are wrapped through NodeTypeMap by their runtime
            // type, so a boxed number works too; a null argument gives an empty value of TValue.
            SetValue(CSharpTypeResolver.CreateValue(value?.GetType() ?? typeof(TValue), value));
        }

        protected virtual void SetValueInternal(ITalvenorValue value)
        {
            Value = value;
        }

        private void UpdateId()
        {
            // A thing with token "dev" and a node named "temp" give the id dev:temp.
            NodeId = Thing == null ? null : new NodeId(Thing.Token, Name);
        }

        public override string ToString()
        {
            // For a node "temp" holding an int, this prints "{ Name = temp, Type = Int }".
            return new {Name, Type = Value.Type.ToString()}.ToString();
        }
    }
}
