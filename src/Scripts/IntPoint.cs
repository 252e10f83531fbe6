// A cell of a menu grid. Two points with the same x and y are the same key.
public class IntPoint {

	public int x;
	public int y;

	public IntPoint(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public override bool Equals(object obj)
	{
		IntPoint other = obj as IntPoint;
		return other != null && other.x == x && other.y == y;
	}

	public override int GetHashCode()
	{
		return (x * 397) ^ y;
	}
}
