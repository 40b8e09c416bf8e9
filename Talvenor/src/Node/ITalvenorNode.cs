using Talvenor.Api;
using Talvenor.Api.Login;
using Talvenor.Common;
using Talvenor.Serialization;
using Talvenor.Value;
using System;

namespace Talvenor.Node
{
    /// <summary>
    /// One node of a thing, holding a typed value plus its unit, type and kind.
    /// </summary>
    public interface ITalvenorNode
    {
        IThing Thing { get;  }

        string Name { get; }

        ITalvenorValue Value { get; set; }

        TalvenorUnit UnitType { get; }

        NodeId NodeId { get; }

        NodeType Type { get; }

        NodeKind Kind { get; }

        /// <summary>
        /// Read-only nodes report themselves as such through this flag.
        /// </summary>
        bool IsReadOnly { get; } 

        void SetValue(ITalvenorValue value);

        /// <summary>
        /// Generic setter for callers holding a raw value instead of an ITalvenorValue.
        /// </summary>
        void Set<TValue>(TValue value);
    }
}
