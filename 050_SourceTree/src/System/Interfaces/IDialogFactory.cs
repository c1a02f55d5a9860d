/*
 * Declares one parameterless ShowDialog operation with no return value.
 */
namespace System.Interfaces
{
    public interface IDialogFactory
    {
        void ShowDialog();
    }
}
