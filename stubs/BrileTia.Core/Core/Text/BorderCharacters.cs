// Stand-in for de.BrileTia.Core.Text.BorderCharacters (the maker's framework, not available): the characters of a text box border.
namespace de.BrileTia.Core.Text
{
    public class BorderCharacters
    {
        /// <summary>The line character draws the top, bottom and both sides; the corners have their own characters.</summary>
        public BorderCharacters(char line, char topLeft, char topRight, char bottomLeft, char bottomRight)
        {
            Line = line;
            TopLeft = topLeft;
            TopRight = topRight;
            BottomLeft = bottomLeft;
            BottomRight = bottomRight;
        }

        public char BottomLeft { get; }
        public char BottomRight { get; }
        public char Line { get; }
        public char TopLeft { get; }
        public char TopRight { get; }
    }
}
