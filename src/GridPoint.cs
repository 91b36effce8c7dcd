using System;

/// <summary>
/// A cell of a chunk's subgrid, or an offset between cells.
/// </summary>
[Serializable]
public class GridPoint
{
	public int row;
	public int col;

	public GridPoint(int Row, int Col)
	{
		row = Row;
		col = Col;
	}
}
