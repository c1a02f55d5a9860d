/*
 * Holds one graph line segment's start and end columns, colour, context string and four flags.
 * Both constructors first place the line at a single column, so StartCol equals EndCol until a
 * caller changes one. The second constructor also sets colour and context, and copies newHead into
 * Terminates.
 */
using System.Drawing;

namespace SourceTree.ViewModel.Log
{
    public class LogGraphEntryLine
    {
        public uint EndCol { get; set; }
        public uint StartCol { get; set; }
        public Color LineColour { get; set; }
        public string LineContext { get; set; }
        public bool Terminates { get; set; }
        public bool Originates { get; set; }
        public bool SharedStart { get; set; }
        public bool IsBlank { get; set; }

        public LogGraphEntryLine(uint col)
        {
            EndCol = col;
            StartCol = col;
            LineContext = null;
            Terminates = false;
            Originates = false;
            SharedStart = false;
            IsBlank = false;
        }

        public LogGraphEntryLine(uint col, Color colour, string context, bool newHead) : this(col)
        {
            LineColour = colour;
            LineContext = context;
            Terminates = newHead;

            // A null or empty context sets Originates to true; any other context leaves it false,
            // as set by the first constructor.
            if (string.IsNullOrEmpty(context))
                Originates = true;
        }
    }
}
