/*
 * Contract with a single method that checks news at startup.
 */
namespace SourceTree.Analytics
{
    public interface INewsService
    {
        void StartupCheckNews();
    }
}
