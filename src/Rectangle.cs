/// <summary>
/// Integer rectangle whose Contains includes the left and top edges but excludes Right() and
/// Bottom(). Center halves the size by integer division, so a rectangle at x 0 that is 5 wide
/// centres at x 2.
/// </summary>
public struct Rectangle
{
    public int x;
    public int y;
    public int width;
    public int height;
    public static Rectangle Zero = new Rectangle(0, 0, 0, 0);

    public Rectangle(int left, int top, int w, int h)
    {
        x = left;
        y = top;
        width = w;
        height = h;
    }

    public int Right()
    {
        return x + width;
    }

    public int Bottom()
    {
        return y + height;
    }

    public Point Center()
    {
        return new Point(x + width / 2, y + height / 2);
    }

    public bool Contains(int xx, int yy)
    {
        return xx >= x && xx < x + width && yy >= y && yy < y + height;
    }
}
