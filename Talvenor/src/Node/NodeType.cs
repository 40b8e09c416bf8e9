using System;

namespace Talvenor.Node
{
    /// <summary>
    /// Range and Enum nodes carry constraints beyond a BasicValue; Function represents a callable
    /// within a thing.
    /// </summary>
    public enum NodeType
    {
        /// <summary>
        /// Simple value such as a string, float, Color etc.
        /// </summary>
        BasicValue,

        /// <summary>
        /// Numerical value which includes a min, max and step
        /// </summary>
        Range,

        /// <summary>
        /// Enum value
        /// </summary>
        Enum,

        /// <summary>
        /// A function within a thing. 
        /// </summary>
        Function,
    }
}
