namespace BridaVo.ViewModel.Mvvm
{
    /// <summary>
    /// A weakly held delegate callable with an untyped argument. Target exposes the receiver, and
    /// MarkForDeletion flags it so the messenger can drop it.
    /// </summary>
    public interface IExecuteWithObject
    {
        object Target { get; }
        /// <summary>
        /// Executes the referred method with the passed in parameter.
        /// If the parameter is not of the expected type, it attempts
        /// to convert it. If the parameter is null and the expected type
        /// is a value type, the method simply does not execute.
        /// This is mainly used by the Messenger engine.
        /// </summary>
        /// <param name="parameter">The parameter passed to the method when it is invoked.</param>
        void ExecuteWithObject(object parameter);
        void MarkForDeletion();
    }
}
