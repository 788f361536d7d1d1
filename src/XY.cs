/*
 * A plain pair of values, x and y (a grid position is row, column).
 */
public class XY<T1, T2>
{
    public T1 x;
    public T2 y;

    public XY(T1 x, T2 y)
    {
        this.x = x;
        this.y = y;
    }

    public override string ToString() => x + "," + y;
}
