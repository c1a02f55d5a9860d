/*
 * Defines a line with editable text and line number, plus a diff line that also carries its
 * modification state.
 */
namespace Atlassian.GutenbergTextView
{
    public interface IBasicLine
    {
        string Content { get; set; }

        int Line { get; set; }
    }
    public interface IDiffLine : IBasicLine
    {
        DiffModification Modification { get; set; }
    }
}
