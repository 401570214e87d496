/// <summary>
/// Mutable reference type holding three integer coordinates, all zero when built with the
/// parameterless constructor.
/// </summary>
public sealed class Vector3Int
{

	public int x {
		get;
		set;
	}

	public int y {
		get;
		set;
	}
	
	public int z {
		get;
		set;
	}

	// defaut constructor
	public Vector3Int() { }

	public Vector3Int(int x, int y, int z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}
}
