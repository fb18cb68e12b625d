/*
 * Holds four immutable integer edge sizes; the parameterless constructor sets all four to zero,
 * which makes IsEmpty true.
 */
namespace Jalmetor.NovaScope.Graph;

internal class BorderSpace
{
    public BorderSpace() : this(0, 0, 0, 0) { }

    public BorderSpace(int left, int right, int top, int bottom)
    {
        Left = left;
        Right = right;
        Top = top;
        Bottom = bottom;
    }

    public int Left { get; }

    public int Right { get; }

    public int Top { get; }

    public int Bottom { get; }

    public bool IsEmpty => Left == 0 && Right == 0 && Top == 0 && Bottom == 0;
}
