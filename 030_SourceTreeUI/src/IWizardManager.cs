namespace SourceTree.UI
{
    /// <summary>
    /// Entry point that shows the first-run wizard.
    /// </summary>
    public interface IWizardManager
    {
        /// <summary>
        /// Runs the wizard.
        /// </summary>
        /// <returns>TRUE if the wizard was successfully completed, FALSE if it was aborted or 
        /// NULL if the wizard is unapplicable (for example, values already set via command line)
        /// </returns>
        bool? Run();
    }
}
