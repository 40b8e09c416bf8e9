/*
 * Wraps a delegate from an array of values to one value as a Function-type node, whose own value
 * is the empty bool and which starts writable.
 */
using System;

namespace Talvenor.Node
{
    using Talvenor.Value;
    using Talvenor.Value.SimpleTypes;

    public class NodeFunction : TalvenorNode
    {
        public NodeFunction(string name, Func<ITalvenorValue[], ITalvenorValue> function, NodeKind kind = NodeKind.Normal, IThing device = null)
            : base(name, TalvenorBool.Null, NodeType.Function, kind, TalvenorUnit.None, false, device)
        {
            FunctionPointer = function;
        }

        /// <summary>
        /// Set only by the constructor; this class never calls it itself.
        /// </summary>
        public Func<ITalvenorValue[], ITalvenorValue> FunctionPointer { get;  }


    }

}
