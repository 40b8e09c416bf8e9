namespace BridaVo.ViewModel.Mvvm
{
    /// <summary>
    /// Result-returning form of IExecuteWithObject, used when the messenger needs a value back from
    /// the delegate it invokes.
    /// </summary>
    public interface IExecuteWithObjectAndResult
    {
        /// <summary>
        /// Executes the referred method with the passed in parameter.
        /// If the parameter is not of the expected type, it attempts
        /// to convert it. If the parameter is null and the expected type
        /// is a value type, the method simply does not execute.
        /// This is mainly used by the Messenger engine.
        /// </summary>
        /// <param name="parameter">The parameter passed to the method when it is invoked.</param>
        /// <returns>The result of the execution as computed by the delegate.</returns>
        object ExecuteWithObject(object parameter);
    }
}
